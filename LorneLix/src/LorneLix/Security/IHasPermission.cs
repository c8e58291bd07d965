/*
 * Extends System.Security.IPermission with a flag reporting whether the permission is held.
 */
using System.Security;

namespace lornelix.Security
{
    public interface IHasPermission : IPermission
    {
        bool HasPermission { get; }
    }
}
