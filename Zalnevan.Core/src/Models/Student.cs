/*
 * Plain student record, filled directly or from a dictionary with name, surname and guid keys; a
 * missing key leaves its field null. GetFullName follows the same rules as Member.GetFullName.
 */
using System;
using System.Collections.Generic;

namespace Zalnevan.Core.Models
{
    public class Student
    {
        public string Guid { get; set; }

        public string Surname { get; set; }

        public string Name { get; set; }

        public Student()
        {
        }

        public Student(Dictionary<string, object> properties)
        {
            if (properties != null)
            {
                properties.TryGetValue("name", out object name);
                properties.TryGetValue("surname", out object surname);
                properties.TryGetValue("guid", out object guidObject);

                // A non-string value under any of the three keys makes its cast throw.
                Guid = (string)guidObject; 
                Name = (string)name;
                Surname = (string)surname;
            }
        }

        public string GetFullName()
        {
            if (Name != null) 
            {
                if (string.IsNullOrWhiteSpace(Surname)) 
                {
                    return Name;
                }
                return Name + " " +Surname;
            }
            return "";
        }

        public string GetCustomGuid()
        {
            // Builds an upper-cased NAME-SURNAME key using current-culture ToUpper. A null part
            // becomes empty, so Name null with Surname "x" gives "-X".
            return Name?.ToUpper() + "-" + Surname?.ToUpper();
        }
    }
}
