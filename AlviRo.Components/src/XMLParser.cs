/*
 * Turns XML text whose root holds Item elements into lists of CategoryInfo or Subject, one object
 * per Item. Each field comes from the child element of the same name. Both methods return null for
 * null or empty input and an empty list when the root has no Item.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlviRo.Model;


namespace AlviRo.Components
{
    public class XMLParser
    {
        public static List<CategoryInfo> ParseCategoryInfo(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString)) return null;

            using (TextReader textReader = new StringReader(xmlString))
            {
                // Malformed XML throws from XDocument.Load, and nothing here catches it.
                XDocument doc = XDocument.Load(textReader);
                XElement xele = doc.Root;
                // A missing child element makes .Value throw NullReferenceException when ToList
                // runs the query.
                var categoryInfoList = from item in xele.Elements("Item")
                                       select new CategoryInfo()
                                       {
                                           CategoryId = item.Element("CategoryId").Value,
                                           CategoryName = item.Element("CategoryName").Value,
                                           CategoryAbbr = item.Element("CategoryAbbr").Value,
                                           CategoryEnAbbr = item.Element("CategoryEnAbbr").Value,
                                           CategoryGenre = item.Element("CategoryGenre").Value,
                                       };
                // ToList runs the projection here, inside the using block.
                return categoryInfoList.ToList();
            }

        }


        public static List<AlviRo.Model.Subject> ParseSubject(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString)) return null;

            using (TextReader textReader = new StringReader(xmlString))
            {
                XDocument doc = XDocument.Load(textReader);
                XElement xele = doc.Root;

                var subjects = from item in xele.Elements("Item")
                               select new AlviRo.Model.Subject()
                               {
                                   SubjectId = item.Element("SubjectId").Value,
                                   SubjectIconPath = item.Element("SubjectIconPath").Value,
                                   SubjectName = item.Element("SubjectName").Value,
                                   SubjectInfo = item.Element("SubjectInfo").Value,
                                   ViewCount = System.Convert.ToInt32(item.Element("ViewCount").Value),
                                   PostTime = item.Element("PostTime").Value
                               };

                return subjects.ToList();
            }

        }
    }
}
