/*
 * Loads an embedded asset bundle and keeps the character portrait and skill icon sprites from it
 * in static fields that other code reads. PopulateAssets loads the bundle from the assembly's
 * manifest resource stream only while Bundle is null, registers it with an R2API resources
 * provider under "@Mithrix", then looks up each sprite by asset name.
 */
using RoR2;
using System.IO;
using UnityEngine;
using R2API;
using System.Reflection;

namespace PlayerMithrix
{
    public static class Assets
    {
        public static AssetBundle Bundle;

        public static R2API.AssetBundleResourcesProvider Provider;

        public static Sprite charPortrait;
        public static Sprite iconP;
        public static Sprite icon1;
        public static Sprite icon2;
        public static Sprite icon3;
        public static Sprite icon4;

        public static void PopulateAssets()
        {
            // The null check lets repeat calls reuse the bundle already in memory instead of
            // loading the same stream a second time.
            if (Bundle == null)
            {
                using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PlayerMithrix.mithrixicons"))
                {
                    Bundle = AssetBundle.LoadFromStream(assetStream);
                    Provider = new R2API.AssetBundleResourcesProvider("@Mithrix", Bundle);
                }
            }

            #region Icons
            // These lookups run on every call, even when the bundle came from an earlier call.
            charPortrait = Bundle.LoadAsset<Sprite>("Mithrix");

            icon1 = Bundle.LoadAsset<Sprite>("LunarSledgeIcon");
            icon2 = Bundle.LoadAsset<Sprite>("LunarShardsIcon");
            icon3 = Bundle.LoadAsset<Sprite>("LunarAgilityIcon");
            icon4 = Bundle.LoadAsset<Sprite>("CrushingLeapIcon");
            #endregion
        }

        private static Sprite CreateSprite(byte[] resourceBytes)
        {
            if (resourceBytes == null)
            {
                throw new System.ArgumentNullException(nameof(resourceBytes));
            }

            // The bytes must be raw pixel data sized for a 256 by 256 texture in its default
            // format, not an encoded image file; the sprite covers the whole texture with a
            // centred pivot.
            Texture2D tex = new Texture2D(256, 256);
            tex.LoadRawTextureData(resourceBytes);
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot: new Vector2(0.5f, 0.5f));
        }
    }
}
