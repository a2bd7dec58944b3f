using System;
using System.Xml.Serialization;

namespace TaskStructure
{
    /// <summary>
    /// One task user as stored in the users file; the password is kept encrypted there.
    /// </summary>
    public class Users
    {
        [XmlElement]
        public string Username;
        [XmlElement]
        public string DomainName;
        [XmlElement]
        public string Password;
        [XmlElement]
        public int UserID;
    }
}
