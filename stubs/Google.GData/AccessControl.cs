// Stand-in for the Google Data (GData) .NET client, namespace Google.GData.AccessControl: the
// access-list types. The local document store keeps no access lists, so a feed of them cannot be
// queried or added to (see Service and AtomFeed).
using System;
using Google.GData.Client;

namespace Google.GData.AccessControl
{
    public class AclQuery : FeedQuery
    {
    }

    public class AclFeed : AtomFeed
    {
        public AclFeed(Uri uri, IService service) { }
    }

    public class AclRole
    {
        public AclRole(string value) { }
    }

    public class AclScope
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class AclEntry : AtomEntry
    {
        public AclRole Role { get; set; }
        public AclScope Scope { get; set; }
    }
}
