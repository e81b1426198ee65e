namespace DrabeRia.Libs.Defintions
{
    /// <summary>
    ///     The support server's answer to a report or an upload.
    /// </summary>
    public class PostResponse
    {
        public string group_id { get; set; }

        public string dw_id { get; set; }
    }
}
