/*
 * Contract for components that need an Initialize call.
 */
namespace GameInfrastructure
{
    public interface IGameComponent
    {
        void Initialize();
    }
}
