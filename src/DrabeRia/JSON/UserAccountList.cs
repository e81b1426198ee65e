namespace DrabeRia.JSON
{
    /// <summary>
    ///     A user account of the machine.
    /// </summary>
    public class UserAccountList
    {
        public string UserName { get; set; }
        public string AccountType { get; set; }
    }
}
