// Stand-in for the EFExtensions library (namespaces Microsoft.Data.Extensions and EFExtensions),
// which NuGet does not serve here: only the members the service calls.
namespace Microsoft.Data.Extensions
{
    public class Materializer<T>
    {
    }
}

namespace EFExtensions
{
    public static class ExtensionesEF
    {
    }
}
