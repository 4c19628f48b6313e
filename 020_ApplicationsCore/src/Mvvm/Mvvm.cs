// DialogContextViewModel names this namespace in a using line; it holds no class.
namespace Applications.Core.Mvvm
{
}
