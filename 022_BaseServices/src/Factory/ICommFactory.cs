/*
 * Returns a comm service for a controller and language code, reusing a cached one by default.
 */
using CommServices.Services.Comms;
using Common;

namespace BaseServices.Factory
{
    public interface ICommFactory
    {
        ICommService Get(Controller controller, LanguageCode code, bool useCached = true);
        void Close();
    }
}
