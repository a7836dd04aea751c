namespace EasyShare
{
    /// <summary>
    /// A user name, Domain\Name, with the rights it has or is to get on a share.
    /// </summary>
    public class User
    {
        public string UserName { get; set; }
        public bool AllowRead { get; set; }
        public bool AllowFullControl { get; set; }
    }
}
