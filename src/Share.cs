using System.Collections.Generic;

namespace EasyShare
{
    /// <summary>
    /// A share of a folder and the users its permissions allow.
    /// </summary>
    public class Share
    {
        public string ShareName { get; set; }
        public List<User> UsersList { get; set; }
    }
}
