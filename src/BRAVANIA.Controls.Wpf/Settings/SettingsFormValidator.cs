using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace BRAVANIA.Controls.Wpf.Settings;

/// <summary>
/// Shared validation for the generic settings form. It evaluates the same <see cref="ValidationAttribute"/>
/// rules for each editable property, so field-level UI and the save gate never drift apart.
/// </summary>
public static class SettingsFormValidator
{
    /// <summary>
    /// Validates the entire settings object (all properties plus any object-level <c>IValidatableObject</c>
    /// rules). Returns false with the first error message when any rule fails; the caller refuses to save.
    /// </summary>
    public static bool TryValidate(object instance, out string? firstError)
    {
        ArgumentNullException.ThrowIfNull(instance);

        var results = new List<ValidationResult>();
        var context = new ValidationContext(instance);
        var isValid = Validator.TryValidateObject(instance, context, results, validateAllProperties: true);

        if (isValid)
        {
            firstError = null;
            return true;
        }

        var first = results[0];
        firstError = first.ErrorMessage
            ?? first.MemberNames.FirstOrDefault()
            ?? "设置校验失败";
        return false;
    }

    /// <summary>
    /// Returns a map of property name to the first validation error message for every readable and writable
    /// property; properties that pass validation are absent. Collection-typed values are skipped (except
    /// strings) to avoid spurious errors.
    /// </summary>
    public static IReadOnlyDictionary<string, string> GetPropertyErrors(object instance)
    {
        ArgumentNullException.ThrowIfNull(instance);

        var errors = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var property in instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            if (!property.CanRead || !property.CanWrite)
            {
                continue;
            }

            if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string))
            {
                continue;
            }

            var value = property.GetValue(instance);
            var propertyContext = new ValidationContext(instance) { MemberName = property.Name };
            var propertyResults = new List<ValidationResult>();

            if (!Validator.TryValidateProperty(value, propertyContext, propertyResults))
            {
                errors[property.Name] = propertyResults[0].ErrorMessage ?? property.Name;
            }
        }

        return errors;
    }
}
