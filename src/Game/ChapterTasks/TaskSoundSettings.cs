/*
 * Holds the optional begin and end sound keys of a task plus an optional end-sound order. Parse
 * reads them from a Lua table row and places them in the "common" resource group; Create builds
 * them from names in a given group. The implicit bool conversion lets callers test a possibly null
 * instance directly.
 */
using ObleNia.ResourceSystem.Internal;
using NLua;
using System;
using UnityEngine;

namespace Game.ChapterTasks
{
    public class TaskSoundSettings
    {
        public ICompositeKey BeginSound { get; private set; }
        public ICompositeKey EndSound { get; private set; }
        public int? EndSoundOrder { get; private set; }

        /// <summary>
        /// Returns null when slots 6 and 7 are both empty. The end entry has the form "name,order":
        /// "chime,2" gives an EndSound key for "chime" and EndSoundOrder 2, while "chime" alone
        /// leaves EndSoundOrder null. A non-numeric order part makes int.Parse throw.
        /// </summary>
        public static TaskSoundSettings Parse(LuaTable table)
        {
            string beginSound = table[6] as string;
            string endSounds = table[7] as string;

            bool isEndSoundNullOrEmpty = string.IsNullOrEmpty(endSounds);

            if (string.IsNullOrEmpty(beginSound) && isEndSoundNullOrEmpty)
            {
                return null;
            }

            var settings = new TaskSoundSettings
            {
                BeginSound = string.IsNullOrEmpty(beginSound) ? null : BuildResourceKey(beginSound)
            };
            
            if (isEndSoundNullOrEmpty == false)
            {
                var parameters = endSounds.Split(',');
                settings.EndSound = BuildResourceKey(parameters[0]);
                if (parameters.Length > 1)
                {
                    settings.EndSoundOrder = int.Parse(parameters[1]);
                }
            }

            return settings;
        }

        /// <summary>
        /// An empty group logs an error and returns null. Unlike Parse, this returns an instance
        /// even when both sound names are empty, and EndSoundOrder is stored only when above 0, so
        /// the default -1 and 0 both leave it null.
        /// </summary>
        public static TaskSoundSettings Create(string resoureGroup, string beginSound, string endSound = null, int endSoundOrder = -1)
        {
            if (string.IsNullOrEmpty(resoureGroup))
            {
                Debug.LogError("TaskSoundSettings: ResoureGroup is null or empty! ");
                return null;
            }

            var settings = new TaskSoundSettings();
            if (string.IsNullOrEmpty(beginSound) == false)
            {
                settings.BeginSound = new CompositeKey(resoureGroup, beginSound);
            }

            if (string.IsNullOrEmpty(endSound) == false)
            {
                settings.EndSound = new CompositeKey(resoureGroup, endSound);
            }

            if (endSoundOrder > 0)
            {
                settings.EndSoundOrder = endSoundOrder;
            }

            return settings;
        }

        public bool HasBeginSound
        {
            get { return BeginSound != null; }
        }
        public bool HasEndSound
        {
            get { return EndSound != null; }
        }

        /// <summary>
        /// True for any non-null instance, whether or not it holds a sound, so "if (settings)" is
        /// only a null check.
        /// </summary>
        public static implicit operator bool(TaskSoundSettings exists)
        {
            return exists != null;
        }

        private static ICompositeKey BuildResourceKey(string soundName)
        {
            return new CompositeKey("common", soundName);
        }
    }
}
