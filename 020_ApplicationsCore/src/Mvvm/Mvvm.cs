// DialogContextViewModel names this namespace in a using line; the first commit holds no class of it.
namespace Applications.Core.Mvvm
{
}
