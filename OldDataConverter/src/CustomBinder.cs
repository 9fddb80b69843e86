/*
 * Redirects type names met while reading the legacy settings file, so the stored graph is rebuilt
 * only from local classes and permitted types.
 */
using System;
using System.Runtime.Serialization;

namespace OldDataConverter
{

    public class CustomBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // These are exact, case-sensitive matches on the type name alone; the assembly name is
            // ignored, so both names map whichever assembly wrote them.
            if (typeName == "DORTALOR.Settings.DortaLorSettings")
                return typeof(DortaLorSettings_Old);
            if (typeName == "DORTALOR.Settings.AppearanceSettings")
                return typeof(AppearanceSettings_Old);

            // Any other type must pass the same allow-list as the settings file's own binder.
            var type = Type.GetType(typeName) ?? Type.GetType($"{typeName}, {assemblyName}");
            if (type != null && DortaLorSettings_Old.SettingsBinder.IsAllowed(type))
                return type;

            throw new SerializationException($"Unexpected type in settings file: {typeName}");
        }
    }
}
