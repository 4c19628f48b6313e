// This part's behaviors name these namespaces in using lines; they hold no class.
namespace Applications.Core.Mapping
{
}

namespace Applications.Core.Presentation.Common.Templates.Selectors
{
}

namespace Applications.Core.Presentation.ObjectCollection.ViewModels
{
}
