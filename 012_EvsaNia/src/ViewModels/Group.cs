/*
 * Plain holder of a name and a flag marking it as a group; the one-argument constructor leaves the
 * flag false.
 */
using System;

namespace EvsaNia.ViewModels
{
    public class Group
    {
        public String Name { get; set; }
        public Boolean IsGroup { get; set; }

        public Group(String Name) {
            this.Name = Name;
            IsGroup = false;
        }
        public Group(String Name,Boolean IsGroup)
        {
            this.Name = Name;
            this.IsGroup = IsGroup;
        }
    }

}
