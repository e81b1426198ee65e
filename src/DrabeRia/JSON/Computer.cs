/*
 * Computer system details as plain strings, serialized as the report's computerSystem object;
 * unset fields stay null.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The computer system.
    /// </summary>
    public class Computer
    {
        public string Domain { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string DomainRole { get; set; }
        public string AccountType { get; set; }
    }
}
