/*
 * Marks objects that expose a read-only ISite and declares no setter.
 */
namespace GarlaZa.Core.Modules
{
    public interface ISiteAssignable
	{

		#region Eigenschaften

		ISite Site { get; }

		#endregion
	}
}
