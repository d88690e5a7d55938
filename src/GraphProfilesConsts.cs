/*
 * Builds eight fixed graphics profiles in the static constructor and exposes the Android selection
 * through ProfilesList. The profiles cover four formats: each has a 1x version at 1024x768 with
 * scale 1 and a 2x version at 2048x1536 with scale 2. Profiles and ProfilesForAndroid refer to one
 * list that holds only the etc pair.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ObleNia.ResourceSystem;
using UnityEngine;

public static class GraphProfilesConsts
{
    private static readonly GraphProfile Dxt1X;
    private static readonly GraphProfile Etc1X;
    private static readonly GraphProfile Jng1X;
    private static readonly GraphProfile Pvr1X;
    private static readonly GraphProfile Dxt2X;
    private static readonly GraphProfile Etc2X;
    private static readonly GraphProfile Jng2X;
    private static readonly GraphProfile Pvr2X;

    private static readonly List<GraphProfile> ProfilesForAndroid;




    private static readonly List<GraphProfile> Profiles;
    /// <summary>
    /// Each get wraps the same list in a new read-only view, so callers cannot add or remove
    /// profiles through it.
    /// </summary>
    public static ReadOnlyCollection<GraphProfile> ProfilesList { get { return Profiles.AsReadOnly(); } }

    static GraphProfilesConsts()
    {
        Dxt1X = new GraphProfile("dxt 1x", new Vector2(1024, 768), GraphResourcesFormats.dxt, 1);
        Etc1X = new GraphProfile("etc 1x", new Vector2(1024, 768), GraphResourcesFormats.etc, 1);
        Jng1X = new GraphProfile("jng 1x", new Vector2(1024, 768), GraphResourcesFormats.jng, 1);
        Pvr1X = new GraphProfile("pvr 1x", new Vector2(1024, 768), GraphResourcesFormats.pvr, 1);

        // The 2x profiles double both 1x dimensions, for example 1024 becomes 2048, which matches
        // scale argument 2.
        Dxt2X = new GraphProfile("dxt 2x", new Vector2(2048, 1536), GraphResourcesFormats.dxt, 2);
        Etc2X = new GraphProfile("etc 2x", new Vector2(2048, 1536), GraphResourcesFormats.etc, 2);
        Jng2X = new GraphProfile("jng 2x", new Vector2(2048, 1536), GraphResourcesFormats.jng, 2);
        Pvr2X = new GraphProfile("pvr 2x", new Vector2(2048, 1536), GraphResourcesFormats.pvr, 2);

        var profilesForAdnroid = new List<GraphProfile>();
        profilesForAdnroid.Add(Etc1X);
        profilesForAdnroid.Add(Etc2X);

        ProfilesForAndroid = profilesForAdnroid;
        // Profiles is assigned the same list instance, not a copy.
        Profiles = ProfilesForAndroid;


    }


}
