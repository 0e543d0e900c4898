/*
 * Wraps a source of Bibliothek decisions and forwards its yes-or-no answer first to the callback
 * stored at construction, then to the caller's. If the wrapped source never answers, neither
 * callback is called.
 */
namespace sanjuan
{
    public class UseBibliothekNowTee: UseBibliothekNow
    {
        private UseBibliothekNow wrappedSelect;
        private ChooseUseBibliothekNowResult resultCallback;


        public UseBibliothekNowTee(UseBibliothekNow wrappedSelect, ChooseUseBibliothekNowResult resultCallback)
        {
            this.wrappedSelect = wrappedSelect;
            this.resultCallback = resultCallback;
        }


        public void chooseUseBibliothekNow(ChooseUseBibliothekNowResult resultCallback)
        {
            wrappedSelect.chooseUseBibliothekNow(delegate(bool useNow){
                this.resultCallback(useNow);
                resultCallback(useNow);
            });
        }
    }
}
