/*
 * Base type for every navigation argument object; it carries no data.
 */
namespace Zalnevan.Core.ViewModels.ParametersModels
{
    public class EmptyParameters
    {
        public EmptyParameters()
        {
        }
    }
}
