// The first commit's behaviors name these namespaces in using lines; it holds no class of them.
namespace Applications.Core.Mapping
{
}

namespace Applications.Core.Presentation.Common.Templates.Selectors
{
}

namespace Applications.Core.Presentation.ObjectCollection.ViewModels
{
}
