/*
 * Declares an internal interface with one parameterless, void stop method.
 */
namespace Xamarin.Helpers
{
    interface pluginliberar
    {
        void stop();
    }
}
