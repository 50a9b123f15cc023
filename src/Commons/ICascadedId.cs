/*
 * Lets any entity expose a readable and writable cascade path string.
 */
namespace Sylavex.EngineeringService.commons
{
    /// <summary>
    /// 机构层级ID，如 ".0.0007.0001."
    /// </summary>
    public interface ICascadedId
    {
        string CascadeId { get; set; }
    }
}
