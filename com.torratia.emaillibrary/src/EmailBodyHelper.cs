/*
 * Splits an HTML email body into pieces that can be edited and then joined back into one document.
 * Dissassemble takes the last `<html>` section when there are several, keeps the opening html,
 * head and body tags as strings, stores each tag inside the head as a head part, and lifts div
 * blocks out of the body as body parts keyed by their id. Any leftover body text is stored as a
 * body part under "ORIGINAL". The part methods and meta tag methods then edit those two ordered
 * lists of id/html pairs. ToString rebuilds a document from the saved start tags, the lists and
 * fixed closing tags. Parsing is plain string searching on a lowercased copy, whose indexes are
 * used on the original text because lowercasing keeps the length.
 */
namespace com.torratia.emaillibrary
{
    using System;
    using System.Collections.Generic;
    using Chilkat;
    using System.Linq;

    public class EmailBodyHelper
    {
        Chilkat.HtmlToXml xml;
        /// <summary>
        /// Each of these holds a whole start tag as found, attributes included, such as "&lt;body
        /// bgcolor=white&gt;". They stay empty until Dissassemble runs, and they are empty when the
        /// tag is absent.
        /// </summary>
        string html_root;
        string html_head;
        string html_body;
        /// <summary>
        /// Ordered id/html pairs. Head parts are never replaced by id, so ids may repeat. Body
        /// parts are keyed by a div's id, by "" for a div without one, or by "ORIGINAL" for
        /// leftover body text.
        /// </summary>
        List<KeyValuePair<string, string>> htmlHeadParts;
        List<KeyValuePair<string, string>> bodyParts;

        /// <summary>
        /// Works like string.IndexOf(char, int), but returns -1 instead of throwing when startIndex
        /// is past the end. A startIndex equal to the length also gives -1, because the loop never
        /// runs.
        /// </summary>
        private int IndexOfChar(string text, int startIndex, char value)
        {
            if (startIndex > text.Length)
            {
                return -1;
            }
            for (int index = startIndex; index < text.Length; index++)
            {
                if (text[index] == value)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns each outermost div block in order and removes those blocks from html through the
        /// ref parameter. On error it returns the blocks found so far, sets errorMessage, and
        /// leaves html unchanged, because the removal loop is never reached.
        /// </summary>
        private string[] ExtractDivs(ref string html, out string errorMessage)
        {
            errorMessage = "";
            string lowerHtml = html.ToLower();
            List<string> divs = new List<string>();
            try
            {
                int startIndex = -1;
                int endIndex = -1;
                startIndex = lowerHtml.IndexOf("<div");
                if (startIndex == -1)
                {
                    startIndex = lowerHtml.IndexOf("<DIV");
                }

                // Each block runs from a "<div" to its own "</div>": every "<div" nested before
                // the closing tag found so far moves the end on to the next "</div>". The search
                // goes on after the block.
                while (startIndex > -1)
                {
                    endIndex = lowerHtml.IndexOf("</div>", startIndex);
                    for (int innerIndex = lowerHtml.IndexOf("<div", startIndex + 1); innerIndex > -1 && innerIndex < endIndex; innerIndex = lowerHtml.IndexOf("<div", innerIndex + 1))
                    {
                        // If no further "</div>" exists, endIndex becomes -1. That ends the loop
                        // through its innerIndex < endIndex test and leads to the exception below.
                        endIndex = lowerHtml.IndexOf("</div>", endIndex + 6);
                    }
                    if (endIndex == -1)
                    {
                        endIndex = lowerHtml.IndexOf("</DIV>", startIndex);
                    }
                    if (endIndex == -1)
                    {
                        throw new Exception("Could not find end tag");
                    }
                    // Adding 6, the length of "</div>", keeps the closing tag. For example,
                    // startIndex 10 and endIndex 40 take the 36 characters from 10 through 45.
                    divs.Add(html.Substring(startIndex, endIndex + 6 - startIndex));
                    startIndex = lowerHtml.IndexOf("<div", endIndex);
                    if (startIndex == -1)
                    {
                        startIndex = lowerHtml.IndexOf("<div", endIndex);
                    }
                }
                foreach (string div in divs)
                {
                    // Replace removes every occurrence of the block text, so an identical copy of
                    // a block elsewhere in the body is removed as well.
                    html = html.Replace(div, "");
                }
                return divs.ToArray();
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return divs.ToArray();
            }
        }
        /// <summary>
        /// Collects every "&lt;...&gt;" span in order and drops the text between tags. For example,
        /// "&lt;title&gt;x&lt;/title&gt;" yields "&lt;title&gt;" and "&lt;/title&gt;" as two
        /// separate entries, so head parts are single tags, not whole elements. A '&lt;' with no
        /// later '&gt;' stops the scan and sets errorMessage.
        /// </summary>
        private string[] GimmeThoseTagsMan(string html, out string errorMessage)
        {
            errorMessage = "";
            List<string> tags = new List<string>();
            try
            {
                int startIndex = -1;
                int endIndex = -1;
                startIndex = html.IndexOf('<');
                while (startIndex > -1)
                {
                    endIndex = html.IndexOf('>', startIndex);
                    if (endIndex == -1)
                    {
                        throw new Exception("Could not find end tag");
                    }
                    tags.Add(html.Substring(startIndex, endIndex + 1 - startIndex));
                    startIndex = html.IndexOf('<', endIndex);
                }
                return tags.ToArray();
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return tags.ToArray();
            }
        }
        /// <summary>
        /// Returns the raw text between the end of the first start tag whose name begins with
        /// tagName and the next closing tag of that name. If the start tag is absent, the result is
        /// "" with no error. If either end cannot be found, the result is "" with errorMessage set.
        /// </summary>
        private string GetHTMLTagContent(string html, string tagName, out string errorMessage)
        {
            errorMessage = "";
            string lowerHtml = html.ToLower();
            string content = "";
            int contentStart = -1;
            int contentEnd = -1;
            try
            {
                int tagIndex = lowerHtml.IndexOf("<" + tagName);
                if (tagIndex > -1)
                {
                    // The search begins at the last letter of the name, because the "<" adds one.
                    // For "<head>" at index 0, the search starts at 4 ('d'), finds '>' at 5, and
                    // the content starts at 6.
                    int startTagEnd = IndexOfChar(lowerHtml, tagIndex + tagName.Length, '>');
                    if (startTagEnd == -1)
                    {
                        throw new Exception("End of Start Tag Not Found");
                    }
                    contentStart = startTagEnd + 1;
                    int endTagIndex = lowerHtml.IndexOf("</" + tagName, contentStart);
                    if (endTagIndex == -1)
                    {
                        throw new Exception("End Tag Not Found");
                    }
                    contentEnd = endTagIndex;
                    content = html.Substring(contentStart, contentEnd - contentStart);
                }
                return content;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return "";
            }
        }
        /// <summary>
        /// Returns the complete start tag, from "&lt;" through its "&gt;", with the original casing
        /// and all attributes. The result is "" when the tag is absent.
        /// </summary>
        private string GetHTMLTagPart(string html, string tagName, out string errorMessage)
        {
            errorMessage = "";
            string lowerHtml = html.ToLower();
            string tagPart = "";
            try
            {
                int tagIndex = lowerHtml.IndexOf("<" + tagName);
                if (tagIndex > -1)
                {
                    int startTagEnd = IndexOfChar(lowerHtml, tagIndex + tagName.Length, '>');
                    if (startTagEnd == -1)
                    {
                        throw new Exception("End of Start Tag Not Found");
                    }
                    tagPart = html.Substring(tagIndex, startTagEnd + 1 - tagIndex);
                }
                return tagPart;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return "";
            }
        }
        /// <summary>
        /// Counts every occurrence of "&lt;html" in any case. After each match the search moves one
        /// character past the match's start, so it always progresses.
        /// </summary>
        private int CountHtmlSections(string html)
        {
            int count = 0;
            string lowerHtml = html.ToLower();
            int index = 0;
            while (index > -1)
            {
                index = lowerHtml.IndexOf("<html", index);
                if (index > -1)
                {
                    count++;
                    index++;
                }
            }
            return count;
        }
        /// <summary>
        /// Takes sectionIndex as zero-based and returns the text from that "&lt;html" through the
        /// end of the following "&lt;/html&gt;". The 7 in the length is the length of
        /// "&lt;/html&gt;". If there is no "&lt;/html&gt;", Substring gets a negative length and
        /// throws, which is caught and reported in errorMessage.
        /// </summary>
        private string GetHtmlSection(string html, int sectionIndex, out string errorMessage)
        {
            string lowerHtml = html.ToLower();
            errorMessage = "";
            try
            {
                if (CountHtmlSections(lowerHtml) < sectionIndex)
                {
                    throw new Exception("sectionIndex is out of range");
                }
                int currentSection = 0;
                int index = 0;
                while (index > -1)
                {
                    index = lowerHtml.IndexOf("<html", index);
                    if (index > -1)
                    {
                        if (currentSection == sectionIndex)
                        {
                            int endIndex = lowerHtml.IndexOf("</html>", index);
                            return html.Substring(index, endIndex - index + 7);
                        }
                        if (index < lowerHtml.Length - 1) { index++; }
                        currentSection++;
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return "";

            }
        }
        /// <summary>
        /// With three "&lt;html" sections, sectionCount - 1 = 2 selects the last one. The part
        /// lists are not cleared, so each call appends to whatever earlier calls or the Add methods
        /// stored. Each helper's errorMessage is checked and rethrown, so processing stops at the
        /// first failure.
        /// </summary>
        public void Dissassemble(string bodyHtml, out string errorMessage)
        {
            try
            {
                errorMessage = "";
                int sectionCount = CountHtmlSections(bodyHtml);
                if (sectionCount > 1)
                {
                    bodyHtml = GetHtmlSection(bodyHtml, sectionCount - 1, out errorMessage);
                }
                html_root = GetHTMLTagPart(bodyHtml, "html", out errorMessage);
                if (errorMessage.Length > 0)
                {
                    throw new Exception(errorMessage);
                }
                html_head = GetHTMLTagPart(bodyHtml, "head", out errorMessage);
                if (errorMessage.Length > 0)
                {
                    throw new Exception(errorMessage);
                }
                html_body = GetHTMLTagPart(bodyHtml, "body", out errorMessage);
                if (errorMessage.Length > 0)
                {
                    throw new Exception(errorMessage);
                }
                errorMessage = "";
                string headContent = GetHTMLTagContent(bodyHtml, "head", out errorMessage);
                if (errorMessage.Length > 0)
                {
                    throw new Exception(errorMessage);
                }
                string[] headTags = GimmeThoseTagsMan(headContent, out errorMessage);
                if (errorMessage.Length > 0)
                {
                    throw new Exception(errorMessage);
                }
                // Every head tag is stored under the same key "ORIGINAL". AddHeadPart does not
                // replace by key, so all of them are kept.
                foreach (string headTag in headTags)
                {
                    AddHeadPart("ORIGINAL", headTag);
                }
                string divId;
                {
                    string bodyContent = GetHTMLTagContent(bodyHtml, "body", out errorMessage);
                    if (errorMessage.Length > 0)
                    {
                        throw new Exception(errorMessage);
                    }
                    string[] divs = ExtractDivs(ref bodyContent, out errorMessage);
                    if (errorMessage.Length > 0)
                    {
                        throw new Exception(errorMessage);
                    }
                    // Each div is keyed by its id attribute, or by "" when it has none. The divs
                    // are added without replacing by key, so divs sharing an id, or without one,
                    // are all kept in order.
                    foreach (string div in divs)
                    {
                        divId = "";
                        GetHTMLTagAttribute(div, "id", out divId);
                        bodyParts.Add(new KeyValuePair<string, string>(divId, div));
                    }
                    // Leftover body text is kept only when something other than CR and LF remains
                    // after the divs are removed. AddBodyPart replaces any earlier "ORIGINAL" body
                    // part.
                    if (bodyContent.Replace("\r", "").Replace("\n", "").Length > 0 && bodyContent.Length > 0)
                    {
                        AddBodyPart("ORIGINAL", bodyContent);
                    }
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() adds the exception type and stack trace to the message, so
                // errorMessage is non-empty exactly when a step failed.
                errorMessage = "Problem in Dissassemble:" + ex.ToString();
            }
        }
        /// <summary>
        /// Any exception from unlocking is caught and discarded, so construction always finishes
        /// with empty tags and empty lists.
        /// </summary>
        public EmailBodyHelper()
        {
            xml = new Chilkat.HtmlToXml();
            html_root = "";
            html_head = "";
            html_body = "";
            htmlHeadParts = new List<KeyValuePair<string, string>>();
            bodyParts = new List<KeyValuePair<string, string>>();
            try
            {
                xml.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
            }
            catch (Exception e)
            {
                string f = e.Message;
            }
        }
        /// <summary>
        /// Pieces are joined with "\r". The closing head, body and html tags are written even when
        /// the saved start tags are empty. A body part whose key differs, ignoring case, from its
        /// own id attribute is wrapped in a new div carrying the key as its id. For example,
        /// leftover text under "ORIGINAL" has no id, so it is wrapped in "&lt;div id=ORIGINAL&gt;".
        /// A div without an id has key "" and id "", so it is written unchanged.
        /// </summary>
        public override string ToString()
        {
            string html = "";
            html += html_root + "\r";
            html += html_head + "\r";
            foreach (KeyValuePair<string, string> htmlHeadPart in htmlHeadParts)
            {
                html += htmlHeadPart.Value + "\r";
            }
            html += "</head>\r";
            html += html_body + "\r";
            foreach (KeyValuePair<string, string> bodyPart in bodyParts)
            {
                string partId = "";
                GetHTMLTagAttribute(bodyPart.Value, "id", out partId);
                bool bodyTag = false;
                if (string.Compare(partId, bodyPart.Key, true) != 0)
                {
                    bodyTag = true;
                }
                if (bodyTag)
                {
                    html += string.Format("<div id={0}>", bodyPart.Key) + "\r";
                }
                html += bodyPart.Value + "\r";
                if (bodyTag)
                {
                    html += "</div>\r";
                }
            }
            html += "</body>\r";
            html += "</html>\r";
            return html;
        }

        /// <summary>
        /// Returns the first part whose key matches exactly, with case counted, or null when none
        /// matches.
        /// </summary>
        public string FindBodyPartByID(string id)
        {
            foreach (KeyValuePair<string, string> bodyPart in bodyParts)
            {
                if (bodyPart.Key == id)
                {
                    return bodyPart.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Removes only the first part with that key. Returning right after Remove keeps the
        /// foreach from continuing over a list that has just changed, which would throw.
        /// </summary>
        public void RemoveBodyPart(string id)
        {
            foreach (KeyValuePair<string, string> bodyPart in bodyParts)
            {
                if (bodyPart.Key == id)
                {
                    bodyParts.Remove(bodyPart);
                    return;
                }
            }
        }
        /// <summary>
        /// Appends without checking the id, so repeated ids are all kept.
        /// </summary>
        public void AddHeadPart(string id, string html)
        {
            htmlHeadParts.Add(new KeyValuePair<string, string>(id, html));
        }
        /// <summary>
        /// Removing first replaces the first part with that id. A replaced part moves to the end of
        /// the list.
        /// </summary>
        public void AddBodyPart(string id, string html)
        {
            RemoveBodyPart(id);
            bodyParts.Add(new KeyValuePair<string, string>(id, html));
        }
        /// <summary>
        /// The removal happens before the insert, so insertIndex counts positions in the shortened
        /// list. For example, [a,b,c] with InsertBodyPart(2, "a", …) becomes [b,c] and then
        /// [b,c,a]. An index above the list's count throws ArgumentOutOfRangeException.
        /// </summary>
        public void InsertBodyPart(int insertIndex, string id, string html)
        {
            RemoveBodyPart(id);
            bodyParts.Insert(insertIndex, new KeyValuePair<string, string>(id, html));
        }
        /// <summary>
        /// Unlike InsertBodyPart, this removes no existing part with the same id.
        /// </summary>
        public void InsertHeadPart(int insertIndex, string id, string html)
        {
            htmlHeadParts.Insert(insertIndex, new KeyValuePair<string, string>(id, html));
        }
        private bool ElementHasAttribute(string tag, string attribute)
        {
            return false;
        }

        /// <summary>
        /// Matching is done by FindHeadPartbyMetaTag, which compares the name attribute without
        /// regard to case.
        /// </summary>
        public bool HasMetaTag(string metaName)
        {
            KeyValuePair<string, string> kp;
            if (FindHeadPartbyMetaTag(metaName, out kp))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns "" both when no matching meta tag exists and when the tag has no content
        /// attribute.
        /// </summary>
        public string GetMetaTagValue(string metaName)
        {
            KeyValuePair<string, string> kp;
            if (FindHeadPartbyMetaTag(metaName, out kp))
            {
                string contentString = "";
                if (GetHTMLTagAttribute(kp.Value, "content", out contentString))
                {
                    return contentString;
                }
            }
            return "";
        }
        /// <summary>
        /// Looks for a space followed by the attribute name, compared in lowercase. The value is
        /// read after the next '='. If the first character after '=' that is neither a space nor
        /// '&gt;' is a double quote, the value is the text between the first two double quotes from
        /// the '='. Otherwise the value runs up to the next space or '&gt;'. For example, in
        /// `&lt;meta name=author content="A B"&gt;`, name gives "author" and content gives "A B". A
        /// missing closing quote makes Substring throw, which returns false.
        /// </summary>
        private bool GetHTMLTagAttribute(string tagString, string attributeName, out string attributeValue)
        {
            attributeValue = "";
            string ltag = tagString.ToLower();
            bool attribFound = false;
            try
            {
                int attribIndex = ltag.IndexOf(" " + attributeName.ToLower());
                if (attribIndex == -1)
                {
                    attributeName = attributeName.ToUpper();
                }
                attribIndex = ltag.IndexOf(" " + attributeName.ToLower());
                if (attribIndex > -1)
                {
                    int eqIndex = ltag.IndexOf("=", attribIndex + 1);
                    // This loop only decides whether the value is quoted. Single quotes count as
                    // part of an unquoted value.
                    for (int x = eqIndex + 1; x < tagString.Length; x++)
                    {
                        if (tagString[x].ToString() != " " && tagString[x].ToString() != ">")
                        {
                            if (tagString[x].ToString() == "\"")
                            {
                                attribFound = true;
                            }
                            else
                            {
                                attribFound = false;
                            }
                            break;
                        }
                    }
                    // When the value is quoted, this loop returns on its first pass. Otherwise it
                    // scans for the character that ends the value.
                    for (int x = eqIndex + 1; x < tagString.Length; x++)
                    {
                        if (attribFound)
                        {
                            int ind1 = tagString.IndexOf('"',eqIndex);
                            int ind2 = tagString.IndexOf('"', ind1+1);
                            attributeValue = tagString.Substring(ind1 + 1, ind2 - ind1 - 1);
                            return true;
                        }
                        else
                        {
                            if (tagString[x].ToString() == " " || tagString[x].ToString() == ">")
                            {
                                int spaceOrGtThanIndex = x;
                                attributeValue = tagString.Substring(eqIndex + 1, spaceOrGtThanIndex - eqIndex - 1);
                                return true;
                            }
                        }
                    }

                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the first head part whose text contains "meta" anywhere and whose name attribute
        /// equals metaName, ignoring case. When nothing matches, foundPart is left as a default
        /// pair with null key and value. Keys are not used in the match.
        /// </summary>
        public bool FindHeadPartbyMetaTag(string metaName, out KeyValuePair<string, string> foundPart)
        {
            foundPart = new KeyValuePair<string, string>();
            foreach (KeyValuePair<string, string> htmlHeadPart in htmlHeadParts)
            {
                string tagLower = htmlHeadPart.Value.ToLower();
                if (tagLower.IndexOf("meta") > -1)
                {
                    string nameAttribute = "";
                    if (GetHTMLTagAttribute(htmlHeadPart.Value, "name", out nameAttribute))
                    {
                        if (string.Compare(nameAttribute, metaName, true) == 0)
                        {
                            foundPart = htmlHeadPart;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Any existing matching tag is removed and a rebuilt tag is appended, so the meta tag
        /// moves to the end of the head. The name is written unquoted and the value quoted, for
        /// example `&lt;meta name=author content="A B"&gt;`.
        /// </summary>
        public bool SetMetaTagValue(string metaName, string metaValue)
        {
            try
            {
                KeyValuePair<string, string> removePart;
                if (FindHeadPartbyMetaTag(metaName, out removePart))
                {
                    htmlHeadParts.Remove(removePart);
                }
                string newPart = string.Format("<meta name={0} content=\"{1}\">", metaName, metaValue);
                AddHeadPart(metaName, newPart);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
