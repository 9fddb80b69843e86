using System;
using System.Runtime.Serialization;

namespace OldDataConverter
{

    public class CustomBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == "DORTALOR.Settings.DortaLorSettings")
                return typeof(DortaLorSettings_Old);
            if (typeName == "DORTALOR.Settings.AppearanceSettings")
                return typeof(AppearanceSettings_Old);

            return Type.GetType(typeName);
        }
    }
}
