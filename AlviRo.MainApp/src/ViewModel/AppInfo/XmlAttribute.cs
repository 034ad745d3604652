/*
 * Attribute that attaches one name string, kept in XmlName, to a property; at most one per
 * property, and inherited by derived members.
 */
using System;


namespace AlviRo.MainApp.ViewModel.AppInfo
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class XmlAttribute : Attribute
    {
        public string XmlName;
        public XmlAttribute(string name)
        {
            this.XmlName = name;
        }
    }
}
