namespace DrabeRia.Utils.Net
{
    using System.Net;

    /// <summary>
    ///     Creates the web client's requests.
    /// </summary>
    public interface IHttpWebRequestFactory
    {
        HttpWebRequest Create(string url);
    }
}
