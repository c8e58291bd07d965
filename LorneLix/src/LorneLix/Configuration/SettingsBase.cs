/*
 * Validates each derived settings object's data annotations, all properties included, when the
 * base constructor runs, which is before any derived constructor body.
 */
using System.ComponentModel.DataAnnotations;

namespace LorneLix.Configuration
{
	public abstract class SettingsBase
	{
		protected readonly ISettingsProvider SettingsProvider;

		protected SettingsBase(ISettingsProvider settingsProvider)
		{
			this.SettingsProvider = settingsProvider;
			Validate();
		}

		private void Validate()
		{
			var context = new ValidationContext(this, null, null);
			Validator.ValidateObject(this, context, true);
		}
	}
}
