using System.Collections.Generic;
using lornelix.Extensions.Exceptions;

namespace lornelix.Settings
{
    /// <summary>
    /// Each method here builds a new Setting from the old one's fields, so the source setting is
    /// never changed and the change count is carried over unchanged.
    /// </summary>
    public static class SettingExtensions
    {
        /// <summary>
        ///   Returns a new copy of the setting and modifies the data if Save will succeed, otherwise will throw a
        ///   setting has not been loaded correctly exception
        /// </summary>
        /// <typeparam name="T"> </typeparam>
        /// <param name="setting"> </param>
        /// <param name="newData"> </param>
        /// <returns> </returns>
        public static ISetting<T> WithNewData<T>(this ISetting<T> setting, T newData)
        {
            return WithNewData(setting, newData, false);
        }

        /// <summary>
        ///   Returns a new copy of the setting with optionally forcing the new data even if data migration failed
        /// </summary>
        /// <typeparam name="T"> </typeparam>
        /// <param name="setting"> </param>
        /// <param name="newData"> </param>
        /// <param name="forceOverwrite"> </param>
        /// <returns> </returns>
        public static ISetting<T> WithNewData<T>(this ISetting<T> setting, T newData, bool forceOverwrite)
        {
            // A setting whose data failed to load carries its exception, and replacing its data is
            // refused unless the caller forces it, so a save cannot silently overwrite unreadable
            // stored data.
            if(setting.DataException != null && !forceOverwrite)
            {
                // Rethrows the stored load failure, keeping its original stack trace.
                throw setting.DataException.WithPreservedStackTrace();
            }
            return new Setting<T>(setting.Key, setting.Name, newData, setting.SecurityInformation, setting.ChangeCount, setting.Tags);
        }

        public static ISetting<T> WithNewSecurityInformation<T>(this ISetting<T> setting, lornelix.Security.ISecurityInformation newSecurityInformation)
        {
            return new Setting<T>(setting.Key, setting.Name, setting.Data, newSecurityInformation, setting.ChangeCount, setting.Tags);
        }

        public static ISetting<T> WithNewName<T>(this ISetting<T> setting, string newName)
        {
            return new Setting<T>(setting.Key, newName, setting.Data, setting.SecurityInformation, setting.ChangeCount, setting.Tags);
        }

        public static ISetting<T> WithNewTags<T>(this ISetting<T> setting, IEnumerable<ISettingTag> newTags)
        {
            return new Setting<T>(setting.Key, setting.Name, setting.Data, setting.SecurityInformation, setting.ChangeCount, newTags);
        }
    }
}
