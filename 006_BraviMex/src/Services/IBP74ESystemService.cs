using BaseServices.Services;

namespace BraviMex.Services
{
    /// <summary>
    /// The BP74E system service as the program sees it.
    /// </summary>
    public interface IBP74ESystemService : ISystemService
    {
    }
}
