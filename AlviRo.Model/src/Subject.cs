/*
 * Holds a subject's id, name, description, icon path, view count and post time. The getters
 * shorten the description, append the id to the icon path and trim the time from the post time.
 */
using System;
using GalaSoft.MvvmLight;

namespace AlviRo.Model
{
    public class Subject:ViewModelBase
    {
        private string _subjectIconPath;

        public string SubjectId { get; set; }
        public string SubjectName { get; set; }
        private string subjectInfodesc;
        public string SubjectInfo
        {
            get
            {
                // Text over 30 characters is cut to its first 30 plus "...", so a 45-character
                // text reads back as 33 characters; SubjectInfoDesc returns the full text.
                if (subjectInfodesc.Length>30)
	            {
                    return subjectInfodesc.Substring(0,30)+"...";
	            }
                return subjectInfodesc;
            }
            set
            {
                subjectInfodesc = value;
            }
        }
        public string SubjectIconPath
        {
            // The path is built on each read, so a SubjectId set after construction is included.
            get { return _subjectIconPath+"#"+SubjectId+"_subject.png"; }
            set { _subjectIconPath = value; }
        }

        public int ViewCount { get; set; }
        private string postTime;
        public string PostTime
        {
            get { return postTime.Split(' ')[0]; }
            set { postTime = value; }
        }

        public string SubjectInfoDesc
        {
            get { return subjectInfodesc; }
        }

        public Subject()
        {
            SubjectIconPath = "/Icons/defaultAppIcon.jpg";
        }
    }
}
