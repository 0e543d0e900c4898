/*
 * Declares a request type with no fields and only a parameterless constructor.
 */
namespace sanjuan
{
    public class ChooseBibliothekNowRequest
    {
        public ChooseBibliothekNowRequest()
        {
        }
    }
}
