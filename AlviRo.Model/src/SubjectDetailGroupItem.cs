/*
 * Groups applications under an id and a name; the constructor creates an empty list, so AppList
 * can be added to straight away.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace AlviRo.Model
{
    public class SubjectDetailGroupItem:ViewModelBase
    {
         
        public string GroupId { get; set; }

        
        public string GroupName { get; set; }

        public List<ApplicationInfo> AppList { get; set; }

        public SubjectDetailGroupItem()
        {
            AppList = new List<ApplicationInfo>();
        }


    }
}
