/*
 * Declares a site alias, which exposes only a read-only domain address.
 */
namespace GarlaZa.Core.Modules
{
	public interface ISiteAlias
	{
		string DomainAddress { get; }
	}
}
