// Stand-in for the Google Data (GData) .NET client, namespace Google.GData.Client. There is no
// Google service here: sign-in accepts the credentials it is given, and documents and folders are
// kept in a local folder (see LocalStore). Access lists are not kept: their calls throw
// NotSupportedException.
using System;
using System.Collections.Generic;

namespace Google.GData.Client
{
    public delegate void AsyncOperationCompletedEventHandler(object sender, AsyncOperationCompletedEventArgs e);
    public delegate void AsyncOperationProgressEventHandler(object sender, AsyncOperationProgressEventArgs e);

    public class AsyncOperationCompletedEventArgs : EventArgs
    {
    }

    public class AsyncOperationProgressEventArgs : EventArgs
    {
        public int ProgressPercentage { get; set; }
    }

    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message) { }
    }

    public class GDataCredentials
    {
        public GDataCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }
        public string Username { get; private set; }
        public string Password { get; private set; }
    }

    public class RequestSettings
    {
        /// <summary>
        /// The application name is ignored in this stub, unlike the GData client, which sends it
        /// with its requests.
        /// </summary>
        public RequestSettings(string applicationName, GDataCredentials credentials)
        {
            Credentials = credentials;
        }
        public RequestSettings(string applicationName, string username, string password)
            : this(applicationName, new GDataCredentials(username, password))
        {
        }
        public GDataCredentials Credentials { get; private set; }
    }

    public interface IGDataRequestFactory
    {
    }

    public class GDataRequestFactory : IGDataRequestFactory
    {
        public GDataRequestFactory()
        {
            KeepAlive = true;
            // These headers are kept but never sent, as this stub makes no requests, unlike the
            // GData client, which adds each one to its HTTP requests.
            CustomHeaders = new List<string>();
        }
        public bool KeepAlive { get; set; }
        public List<string> CustomHeaders { get; private set; }
    }

    public class GDataGAuthRequestFactory : GDataRequestFactory
    {
        public GDataGAuthRequestFactory(string service, string applicationName) { }
        public int ProtocolMajor { get; set; }
    }

    public class GDataLoggingRequestFactory : GDataGAuthRequestFactory
    {
        public GDataLoggingRequestFactory(string service, string applicationName) : base(service, applicationName) { }
    }

    public interface IService
    {
    }

    /// <summary>
    /// A service holds the credentials and the request factory. Its own feed queries and inserts
    /// are those of the access lists, which this stand-in does not keep.
    /// </summary>
    public class Service : IService
    {
        /// <summary>
        /// Neither event is ever raised in this stub, unlike the GData client, which raises them
        /// for the progress and end of its asynchronous calls.
        /// </summary>
        public event AsyncOperationCompletedEventHandler AsyncOperationCompleted;
        public event AsyncOperationProgressEventHandler AsyncOperationProgress;

        public Service(string serviceName, string applicationName)
        {
            RequestFactory = new GDataGAuthRequestFactory(serviceName, applicationName);
        }
        public IGDataRequestFactory RequestFactory { get; set; }
        public GDataCredentials Credentials { get; set; }

        public void setUserCredentials(string username, string password)
        {
            Credentials = new GDataCredentials(username, password);
        }

        public AtomFeed Query(FeedQuery query)
        {
            throw new NotSupportedException("The local document store keeps no access lists: " + query.Uri);
        }

        public AtomEntry Insert(Uri feedUri, AtomEntry entry)
        {
            throw new NotSupportedException("The local document store keeps no access lists: " + feedUri);
        }
    }

    public class FeedQuery
    {
        public Uri Uri { get; set; }
        public int NumberToRetrieve { get; set; }
    }

    public class AtomEntry
    {
    }

    public class AtomFeed
    {
        public string Feed { get; set; }

        public AtomEntry Insert(AtomEntry entry)
        {
            throw new NotSupportedException("The local document store keeps no access lists.");
        }

        public void Publish()
        {
            throw new NotSupportedException("The local document store keeps no access lists.");
        }
    }

    public class Feed<T>
    {
        public Feed(IEnumerable<T> entries)
        {
            Entries = entries;
        }
        public IEnumerable<T> Entries { get; private set; }
    }
}
