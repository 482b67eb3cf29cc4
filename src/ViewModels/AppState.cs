/*
 * An empty view-model class with no fields, properties or methods.
 */
namespace QUABERIA.App.ViewModels
{
    public class AppState
    {
    }
}
