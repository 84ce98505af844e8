/*
 * Contract for finding level metadata by id and listing levels, either all of them or by game mode
 * or game-mode search. LevelsChanged announces changes, and callback-based requests ask a provider
 * about levels that are not known locally.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;

namespace Carbon.Core.Pipeline
{
    public interface ILevelMetadataService
    {
        event Action LevelsChanged;

        bool LevelExists(Suid levelId);
        LevelMetadataInfo GetLevelById(Suid levelId);
        IEnumerable<LevelMetadataInfo> ListLevels();
        /// <summary>
        /// Templates are left out unless the caller passes false.
        /// </summary>
        IEnumerable<LevelMetadataInfo> ListLevelsByGameMode(Suid gameModeId, bool excludeTemplates = true);
        IEnumerable<LevelMetadataInfo> ListLevelsByGameModeSearch(Suid gameModeSearchId);
        void GetMissingLevelNameFromProvider(Suid levelId, Action<string> onRequestCompleted);
        void LaunchProviderForMissingLevel(Suid levelId, Action<bool> onRequestCompleted);
    }

    public enum ContentOrigin
    {
        Bundled,
        Staging,
        Downloaded
    }
}
