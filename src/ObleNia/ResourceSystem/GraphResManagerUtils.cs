/*
 * Builds one line of load statistics for a loaded graph resource and writes it to the Unity log,
 * using one shared static StringBuilder that is emptied after each message.
 */
using System.Text;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class GraphResManagerUtils
    {
        public static StringBuilder sb = new StringBuilder(1024);
        public static void LoadEndLog(IGraphResource resource, string loggerName)
        {
            // Null or unloaded resources produce no output.
            if (null != resource && resource.Loaded)
            {
                // Every type except ResourceType.Sprite is labelled as a sprites group.
                sb.Append(loggerName).Append(resource.Type != ResourceType.Sprite ? ": Sprites group '" : ": Sprite '");
                sb.Append(resource.Key).Append("' was loaded in ").Append(resource.LoadEndTime - resource.LoadStartTime);
                sb.Append("s\nMode: ").Append(resource.AsyncMode ? "Async" : "Sync");
                sb.Append("\tProfile: '").Append(resource.LoadedProfile.Name);
                sb.Append("'\tFormat: ").Append(resource.LoadedProfile.Format.ToString().ToUpperInvariant());
                // Adds "(forced)" when the loaded profile's format equals the required profile's
                // format.
                if (resource.LoadedProfile.Format.Equals(resource.RequiredProfile.Format))
                    sb.Append("(forced)");
                sb.Append("\tResolution: ")
                    .Append(resource.LoadedProfile.Resolution.x)
                    .Append('x')
                    .Append(resource.LoadedProfile.Resolution.y);

                // log
                Debug.Log(sb.ToString());

                //flush
                sb.Length = 0;
            }
        }
        
    }
}
