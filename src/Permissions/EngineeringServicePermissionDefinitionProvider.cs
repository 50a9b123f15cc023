/*
 * Registers a single permission group. For each name in Groups, Define adds a parent permission
 * EngineeringService.{name} with three children, so the twenty names yield eighty permissions in
 * all. ABP invokes Define when it builds permission definitions, and adding a calculation type
 * here takes only a new entry in Groups.
 */
using Volo.Abp.Authorization.Permissions;

namespace Sylavex.EngineeringService.Permissions
{
    /// <summary>
    /// 权限定义：EngineeringService.{G} 查看，及 .Create、.Update、.Delete
    /// </summary>
    public class EngineeringServicePermissionDefinitionProvider : PermissionDefinitionProvider
    {
        public const string GroupName = "EngineeringService";

        /// <summary>
        /// Names are used verbatim in the permission names, so renaming an entry changes the
        /// permission string itself.
        /// </summary>
        public static readonly string[] Groups =
        {
            "Calculation", "Project", "CurveZav", "StormDesignFlood", "FloodRounting", "FloodForecast", "DischargeCapacity",
            "WaterSurfaceProfile", "XajModel", "WaterHammer", "EarthRockDamCrestElevation", "ElasticFoundationBeam",
            "GravityRetainingWall", "ExposedPenstock", "PipeStructuralDesign", "ProfitingRegulation", "SideChannelSurface",
            "SteadyUniformFlow", "TunnelStructure", "Sluice"
        };

        public override void Define(IPermissionDefinitionContext context)
        {
            var group = context.AddGroup(GroupName);
            foreach (var name in Groups)
            {
                var permission = group.AddPermission(GroupName + "." + name);
                // Children take the parent's full name as a prefix; for example,
                // EngineeringService.Sluice.Create.
                permission.AddChild(permission.Name + ".Create");
                permission.AddChild(permission.Name + ".Update");
                permission.AddChild(permission.Name + ".Delete");
            }
        }
    }
}
