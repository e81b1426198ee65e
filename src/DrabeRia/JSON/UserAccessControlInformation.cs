namespace DrabeRia.JSON
{
    using System;

    /// <summary>
    ///     The User Account Control settings.
    /// </summary>
    public class UserAccessControlInformation
    {
        public string UACEnable { get; set; }
        public Byte ConsentPromptBehaviorAdmin { get; set; }
    }
}
