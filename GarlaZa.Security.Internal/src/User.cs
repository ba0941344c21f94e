/*
 * User with two constructors: one takes only an id, the other takes every stored field as
 * SecurityEntityProvider reads them. Both pass the base class the security settings registered for
 * this type.
 */
using System;
using GarlaZa.Core;
using GarlaZa.Core.Modules;
using System.Globalization;
using System.Data.Common;
using GarlaZa.Core.Modules.Security;
using GarlaZa.Security;

namespace GarlaZa.Security.Internal
{
    using Core;
    using Security.Internal.Data;

    [Serializable()]
    public class User : GarlaZa.Security.User
    {
        protected internal User(int id)
            : base (id, Settings.Security[typeof(User)])
        {
        }

        /// <summary>
        /// Arguments pass to the base class unchanged. When SecurityEntityProvider builds the user,
        /// culture may be null and removeDate is DateTime.MinValue if no removal is stored.
        /// </summary>
        protected internal User(int id, string userName, byte[] passWord, 
        PasswordProvider passwordProvider,
        string givenName, string surName, 
        string email, DateTime birthDate, CultureInfo culture,
        bool removed, DateTime removeDate, string alias, DateTime createDate) :
            base(id, userName, passWord, passwordProvider, givenName, surName, email, birthDate, culture, removed, removeDate,
            alias, createDate, GarlaZa.Core.Settings.Security[typeof(User)])
        {
        }
    }
}
