namespace DrabeRia.Utils.Net
{
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    ///     Sends the web client's requests.
    /// </summary>
    public interface IWebServiceAsync
    {
        Task<WebResponse> GetResponseAsync(HttpWebRequest request);
    }
}
