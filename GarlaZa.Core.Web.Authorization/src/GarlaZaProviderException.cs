/*
 * Defines the provider exception that the role provider throws for duplicate, missing or
 * still-populated roles, adding nothing beyond the base constructors.
 */
namespace GarlaZa.Core.Web.Authorization
{
	using System;
	using System.Configuration.Provider;

	public class GarlaZaProviderException : ProviderException
	{
		public GarlaZaProviderException()
		{
		}

		public GarlaZaProviderException(string message) : base(message)
		{
		}

		public GarlaZaProviderException(string message, Exception innerException) : base (message, innerException)
		{
		}
	}
}
