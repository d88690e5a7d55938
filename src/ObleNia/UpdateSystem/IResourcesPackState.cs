/*
 * Resource pack state: byte counts, progress and pack state, a coroutine download with an optional
 * end callback, and update installation; the resources state gives one main pack plus named case
 * packs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObleNia.UpdateSystem
{
    public interface IResourcesPackState
    {
        int DownloadedBytes { get; }
        int SizeToDownload { get; }

        int SizeTotal { get; }
        float Progress { get; }
        ResourcesPackState.PackState State { get; }

        IEnumerator StartDownload(Action<IResourcesPackState> downloadEndAction = null);
        void InstallUpdate();
    }

    public interface IResourcesState
    {
        IResourcesPackState MainPackState { get; }
        IEnumerable<string> CaseNames { get; }
        IResourcesPackState GetCasePackState(string caseName);
    }
}
