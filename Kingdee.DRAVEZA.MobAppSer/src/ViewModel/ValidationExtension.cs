/*
 * Validates one property of any object against data-annotation attributes and returns the first
 * error message. It returns an empty string when no property name is given or no attribute fails.
 * When the object's runtime type differs from the metadata type argument, that metadata type is
 * attached as an extra source of attributes, so its annotations apply to the runtime type's
 * properties.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.ComponentModel;

using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using System.Windows.Threading;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public static class ValidationExtension
    {
        public static string ValidateProperty<metadatatype>(this object obj,
                                        string propertyName)
        {
            // No validation required
            if (string.IsNullOrEmpty(propertyName))
            {
                return string.Empty;
            }
            var objType = obj.GetType();

            // Add transparent provider if not the original type
            if (objType != typeof(metadatatype))
            {
                // The provider is added through TypeDescriptor for the whole runtime type, not
                // just this object, and it is added again on every call that reaches this line.
                TypeDescriptor.AddProviderTransparent(new AssociatedMetadataTypeTypeDescriptionProvider(objType,
                              typeof(metadatatype)), objType);
            }

            // Get the property value
            var propertyValue = objType.GetProperty(propertyName).GetValue(obj, null);

            // Create validation context
            var context = new ValidationContext(obj, null, null);
            context.MemberName = propertyName;
            List<ValidationResult> results = new List<ValidationResult>();
            // Perform validation
            Validator.TryValidateProperty(propertyValue, context, results);

            // Return results if any were collected
            if (results.Count > 0)
            {
                return results.First().ErrorMessage;
            }
            return string.Empty;
        }
    }
}
