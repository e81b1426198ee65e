/*
 * Member names are the HTTP method tokens; WebRequestClient sends Method.ToString() as the method.
 */
namespace DrabeRia.Libs {
    public enum HttpVerb {
        GET,
        POST,
        PUT,
        DELETE
    }
}
