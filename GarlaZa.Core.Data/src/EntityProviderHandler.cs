using System;
using System.IO;
using System.Reflection;
using System.Collections;

namespace GarlaZa.Core.Data
{
	/// <summary>
	/// Maps each configured supported type to the single provider instance that serves it. A type
	/// listed under two providers ends up with whichever provider is loaded last, and loading again
	/// adds to or overwrites entries without clearing old ones.
	/// </summary>
	public static class EntityProviderHandler
	{
		/// <summary>
		/// The database providers by entity type.
		/// </summary>
		private static Hashtable m_entityProviderHash = new Hashtable();
		
		/// <summary>
		/// Gets the database provider for a specific entity type.
		/// </summary>
		/// <param name="entityType">The type of entity for the data operation.</param>
		/// <returns>
		/// Returns the appropriate static instance for the <see cref="IEntityProvider"/>
		/// of the specified entity type.
		/// </returns>
		public static IEntityProvider GetEntityProvider(Type entityType)
		{
			// Get the appropriate entity provider for the type.
			IEntityProvider provider = (IEntityProvider) m_entityProviderHash[entityType];
			
			// A type that was never loaded gives null from the Hashtable instead of an exception,
			// so the null check is the only signal that no provider is configured.
			if (provider != null)
			{
				return provider; 
			}
			
			// If we made it this far and didn't return an appropriate provider, throw an exception.
			throw new ApplicationException(
				string.Format("The entity provider does not exist for type {0}.", entityType.ToString()));
		}
		
		/// <summary>
		/// Loads the collection of IEntityProvider objects from a configuration stream.
		/// </summary>
		/// <param name="stream">The stream that contains the configuration for the providers.</param>
		public static void LoadEntityProviders(Stream stream)
		{
			// Get the the list of entity providers from the configuration XML.
			EntityProvidersData cfgEntityProviders = new EntityProvidersData();
			// Provider types, and the record types they serve, are all resolved before this method
			// returns. An unresolvable name stops the load, and entries already added by earlier
			// rows stay in the table.
			cfgEntityProviders.ReadXml(stream);
			
			// Get all of the entity providers.
			foreach (
				EntityProvidersData.EntityProvidersRow cfgEntityProvidersRow in 
				cfgEntityProviders.EntityProviders.Rows)
			{
				// Get all of the entity providers.
				foreach (EntityProvidersData.EntityProviderRow cfgEntityProviderRow in 
					cfgEntityProvidersRow.GetEntityProviderRows())
				{
					// Get the full type name of the provider.
					string providerTypeName = cfgEntityProviderRow.Name;

					// Resolve the type.
					Type providerType = Type.GetType(providerTypeName);

					// Type.GetType returns null rather than throwing when a name can't be
					// resolved. A name without an assembly qualifier is found only in the calling
					// assembly or mscorlib.
					if (providerType == null)
					{
						throw new ApplicationException(
							string.Format(
								"The entity provider type does not exist for provider with name '{0}'.",
								providerTypeName));
					}

					// Look up the method that returns the provider instance.
					MethodInfo createProviderInstanceMethodInfo = 
						providerType.GetMethod("GetProviderInstance");

					// Make sure the get provider instance method exists on the type.
					if (
						(createProviderInstanceMethodInfo == null) || 
						(!createProviderInstanceMethodInfo.IsStatic) ||
						(createProviderInstanceMethodInfo.ReturnType != typeof(IEntityProvider)) ||
						(createProviderInstanceMethodInfo.GetParameters().Length != 0))
					{
						// The instance method must be static, take no arguments and be declared to
						// return exactly IEntityProvider. A method whose declared return type is a
						// derived type is rejected, even though it would return a usable instance.
						throw new ApplicationException(
							string.Format(
								@"The entity provider '{0}' does not have the required static method GetProviderInstance() " +
								@"defined. It must return a singleton IEntityProvider instance.",
								providerType.ToString()));
					}

					// Get the singleton instance of this provider.
					IEntityProvider providerInstance = null;

					try
					{
						// Reflection wraps any exception raised inside GetProviderInstance in a
						// TargetInvocationException. The inner exception holds the real cause.
						providerInstance = (IEntityProvider) createProviderInstanceMethodInfo.Invoke(null, null);
					}
					catch (Exception ceptErrorInvokingCreateInstance)
					{
						throw new ApplicationException(
							string.Format(
								"Getting the singleton instance of entity provider '{0}' threw an exception.",
								providerType.ToString()), ceptErrorInvokingCreateInstance);
					}

					// Make sure that this provider has supported types.
					if (cfgEntityProviderRow.GetSupportedTypesRows().Length > 0)
					{
						// Get all the supported types for this provider.
						foreach (
							EntityProvidersData.SupportedTypesRow cfgSupportedTypesRow in
							cfgEntityProviderRow.GetSupportedTypesRows())
						{
							// Get all of the supported types.
							foreach (
								EntityProvidersData.SupportedTypeRow cfgSupportedTypeRow in 
							    cfgSupportedTypesRow.GetSupportedTypeRows())
							{
								// Every supported type gets the same instance, so one provider
								// object is shared by all of its record types.
								string supportedTypeName = cfgSupportedTypeRow.Name;

								// Resolve the type.
								Type supportedType = Type.GetType(supportedTypeName);

								if (supportedType == null)
								{
									throw new ApplicationException(
										string.Format(
											"The entity provider supported type does not exist for type with name {0}.",
											supportedTypeName));
								}

								// Add this supported type and its associated provider to the hashtable.
								m_entityProviderHash[supportedType] = providerInstance;
							}
						}
					}
				}
			}
		}
	}
}
