/*
 * Contract for registering components and checking tokens, answering true or false.
 */
namespace SecurityServices
{
    public interface IAuthGateway
    {
        void RegisterComponent(RegistrableAssembly registrableInstance);
        bool VerifyToken(AuthToken authToken);
    }
}
