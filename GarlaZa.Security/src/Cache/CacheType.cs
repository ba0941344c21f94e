/*
 * Lists the kinds of cached security data: single users and groups, their lists, counts and
 * existence, their site and module access rights, and group hierarchy.
 */
namespace GarlaZa.Security.Cache
{
	public enum CacheType
	{
		User,
		UserAdministrativeAccessLevel,
		UserByName,
		UserExist,
		UserCount,
		Users,
		UserGroups,
		UserSiteAccessRights,
		UserSiteAccessRightsTotal,
		UserModuleAccessRights,
		UserModuleAccessRightsTotal,
		SiteUsers,
		ModuleUsers,
		Group,
		Groups,
		GroupUsers,
		GroupAdministrativeAccessLevel,
		GroupSiteAccessRights,
		GroupSiteAccessRightsTotal,
		GroupModuleAccessRights,
		GroupModuleAccessRightsTotal,
		ParentGroups,
		ChildGroups,
		SiteGroups,
		ModuleGroups
	}
}
