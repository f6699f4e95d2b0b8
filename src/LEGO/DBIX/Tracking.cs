/*
 * Raises tracking notifications for a guided build flow as C# events, and collects asset problems
 * for later batched reporting. State methods join a fixed prefix with product, model and path
 * names by colons and pass one string to OnStateTracked. Custom methods pass an event name plus
 * parallel key and value arrays to OnCustomTracked. A few events fire at most once until the
 * static bit flags are reset; the flags start fully set, so those events stay silent until
 * ResetOneTimeFlags is called. Missing or inconsistent asset IDs accumulate in per-category lists,
 * and the two asset report methods pack them into one bounded debug string and then clear them.
 */
using System;
using System.Collections.Generic;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBIX.Model;
using UnityEngine;

namespace LEGO.DBIX
{
    public class Tracking : ITracking
    {
        // States tracked (unique events)
        private const string STATE_DBIX                   = "dbix";
        private const string STATE_MODEL_SELECTION        = "dbix:modelselection";
        private const string STATE_FIST_STEP              = "dbix:stepview";
        private const string STATE_BUILD_FINISHED_PATH    = "dbix:buildcompletepath";
        private const string STATE_BUILD_FINISHED_MODEL   = "dbix:buildcompletemodel";
        private const string STATE_INFO_SCREEN            = "dbix:infoscreen";              // once per session
        private const string STATE_RESET_MODEL_PATH       = "dbix:resetpath";
        private const string STATE_RESET_MODEL            = "dbix:resetmodel";
        private const string STATE_CONNECTION_ERROR       = "dbix:connectionerror";

        // Custom events (Triggered by the user)
        private const string CUSTOM_EXIT_STEP               = "dbix:stepviewclosed";
        private const string CUSTOM_RESUME_BUILDING         = "dbix:stepviewresume";
        private const string CUSTOM_TOGGLE_EOP_BIGSCREEN    = "dbix:eopSet";
        private const string CUSTOM_TOGGLE_SOUNT_EFFECT     = "dbix:SoundEffectsSet";
        private const string CUSTOM_TOGGLE_GHOST_VIEW       = "dbix:GhostViewSet";
        private const string CUSTOM_SLIDER_USED             = "dbix:sliderWasUsed";
        private const string CUSTOM_SMALL_EOP_CLICKED       = "dbix:smallEopWasClicked";
        private const string CUSTOM_ASSET_MISSING           = "dbix:brickfilemissing";
        private const string CUSTOM_ASSET_WRONG             = "dbix:contentfaulty";

        /// <summary>
        /// Follows the total issue count at the start of the packed debug message, as in
        /// "3_errors,B3001,...".
        /// </summary>
        private const string DEBUG_ERROR_TAG                = "_errors,";

        // Maximum length of the packed debug message
        private const int DICTIONARY_LIMIT                  = 240;

        //Instance of the Tracking.cs (singleton)
        private static Tracking instance;

        /// <summary>
        /// Subscribers receive every state string; with none attached, TrackState drops the call.
        /// </summary>
        public event StateTracked OnStateTracked;
        public event CustomTracked OnCustomTracked;

        // One time flags so we dont track multiple times
        private static int _one_time_flags                  = int.MaxValue;
        
        /// <summary>
        /// keys and values are parallel arrays, so keys[i] names values[i].
        /// </summary>
        public delegate void CustomTracked(string state, string[] keys, string[] values);
        /// <summary>
        /// Selects which of the five missing or wrong lists StoreMissingError and
        /// StoreInconsistencyError append to; CUSTOM entries are packed first with label C.
        /// </summary>
        public enum DATA_ISSUES_TYPE { BRICK, DECORATION, STICKERS, LXFML_DATA, CUSTOM}
        public delegate void StateTracked(string state);
        /// <summary>
        /// Each value's ordinal is a bit position in _one_time_flags, so INFO_SCREEN (5) uses mask
        /// 1 &lt;&lt; 5 = 32; all six positions lie within an int.
        /// </summary>
        enum ONE_TIME_EVENTS { BIG_SCREEN_EOP, GHOST_VIEW_TOGGLE, SOUND_TOGGLE, SLIDER_USED, EOP_CLICKED, INFO_SCREEN }
        
        /// <summary>
        /// Missing-asset IDs per category, filled by StoreMissingError and RecordMissingAssetError
        /// and emptied after TrackCustomMissingAsset reports them.
        /// </summary>
        private List<string> missingBricks                  = new List<string>();
        private List<string> missingDecos                   = new List<string>();
        private List<string> missingStickers                = new List<string>();
        private List<string> missingLXFMLData               = new List<string>();
        private List<string> missingCustomMessages          = new List<string>();
        
        /// <summary>
        /// Same per-category layout for inconsistent data, reported and cleared by
        /// TrackCustomWrongAssetData.
        /// </summary>
        private List<string> wrongBricks                    = new List<string>();
        private List<string> wrongDecos                     = new List<string>();
        private List<string> wrongStickers                  = new List<string>();
        private List<string> wrongLXFMLData                 = new List<string>();
        private List<string> wrongCustomMessages            = new List<string>();

        /// <summary>
        /// Private so that instances come only from Instance.
        /// </summary>
        private Tracking() { }

        /// <summary>
        /// Created lazily on first access and reused afterwards; the one-time flags are static, so
        /// they belong to the type rather than to this object.
        /// </summary>
        public static Tracking Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Tracking();
                }
                return instance;
            }
        }

        /// <summary>
        /// Clearing every bit makes each one-time event reportable once again; until this runs, the
        /// initial all-ones value blocks them.
        /// </summary>
        public void ResetOneTimeFlags()
        {
            _one_time_flags = 0;
        }

        /// <summary>
        /// Sets every bit, so HasTriggered returns true for all one-time events and they are
        /// suppressed until the next reset.
        /// </summary>
        public void BlockOneTimeFlags()
        {
            _one_time_flags = Int32.MaxValue;
        }

        /// <summary>
        /// The null check keeps the call from throwing when no handler is attached.
        /// </summary>
        private void TrackState(string state)
        {
            if (OnStateTracked != null) OnStateTracked(state);
        }

        private void TrackCustom(string state, string[] keys, string[] values)
        {
            if (OnCustomTracked != null) OnCustomTracked(state, keys, values);
        }

        public void TrackStateModelSelectionScreen(string productNumber)
        {
            // For product "1234" this sends "dbix:1234".
            TrackState(STATE_DBIX + ":" + productNumber);
        }

        public void TrackStateModelPathSelectionScreen(string productNumber, string modelName)
        {
            TrackState(STATE_MODEL_SELECTION + ":" + productNumber + ":" + modelName);
        }

        public void TrackStateFirstStep(string productNumber, string modelName, string pathName)
        {
            // For product "1234", model "car" and path "A" this sends "dbix:stepview:1234:car:A".
            TrackState(STATE_FIST_STEP + ":" + productNumber + ":" + modelName + ":" + pathName);
        }

        public void TrackStateBuildCompletePath(string productNumber, string modelName, string pathName)
        {
            TrackState(STATE_BUILD_FINISHED_PATH + ":" + productNumber + ":" + modelName + ":" + pathName);
        }

        public void TrackStateBuildCompleteModel(string productNumber, string modelName)
        {
            TrackState(STATE_BUILD_FINISHED_MODEL + ":" + productNumber + ":" + modelName);
        }

        public void TrackStateResetModelPathProgression(string productNumber, string modelName, string pathName)
        {
            TrackState(STATE_RESET_MODEL_PATH + ":" + productNumber + ":" + modelName + ":" + pathName);
        }

        public void TrackStateResetModelProgression(string productNumber, string modelName)
        {
            TrackState(STATE_RESET_MODEL + ":" + productNumber + ":" + modelName);
        }

        /// <summary>
        /// Reported at most once while the INFO_SCREEN bit is clear; the bit is set right after
        /// sending.
        /// </summary>
        public void TrackStateInfoScreen()
        {
            if (!HasTriggered(ONE_TIME_EVENTS.INFO_SCREEN))
            {
                TrackState(STATE_INFO_SCREEN);
                FlagTrigger(ONE_TIME_EVENTS.INFO_SCREEN);
            }
        }

        public void TrackStateMissingInternetConnection(string productNumber, string modelName)
        {
            // An empty modelName drops the model segment, giving for example
            // "dbix:connectionerror:1234" instead of "dbix:connectionerror:1234:car".
            if (modelName != "")
            {
                TrackState(STATE_CONNECTION_ERROR + ":" + productNumber + ":" + modelName);
            }
            else
            {
                TrackState(STATE_CONNECTION_ERROR + ":" + productNumber);
            }
        }

        /// <summary>
        /// stepNumber is sent as its decimal text, so every value in the array is a string.
        /// </summary>
        public void TrackCustomExitStep(string productNumber, string modelName, string pathName, int stepNumber)
        {
            TrackCustom(CUSTOM_EXIT_STEP,
                        new string[] { "productNumber", "modelName", "pathName", "stepNumber" },
                        new string[] { productNumber, modelName, pathName, stepNumber.ToString()} );
        }

        public void TrackCustomResumeBuilding(string productNumber, string modelName, string pathName, int stepNumber)
        {
            TrackCustom(CUSTOM_RESUME_BUILDING,
                        new string[] { "productNumber", "modelName", "pathName", "stepNumber" },
                        new string[] { productNumber, modelName, pathName, stepNumber.ToString() } );
        }

        public void TrackCustomBigScreenEOP(string productNumber, string modelName, string pathName, int stepNumber, bool state)
        {
            if (!HasTriggered(ONE_TIME_EVENTS.BIG_SCREEN_EOP))
            {
                // state.ToString() gives "True" or "False", lowercased here to "true" or "false".
                TrackCustom(CUSTOM_TOGGLE_EOP_BIGSCREEN,
                            new string[] { "productNumber", "modelName", "pathName", "stepNumber", "state" },
                            new string[] { productNumber, modelName, pathName, stepNumber.ToString(), state.ToString().ToLower() });
                // Setting the bit after sending means a later toggle, even to the opposite state,
                // is not reported until ResetOneTimeFlags.
                FlagTrigger(ONE_TIME_EVENTS.BIG_SCREEN_EOP);
            }
        }

        public void TrackCustomSoundEffect(string productNumber, string modelName, string pathName, int stepNumber, bool state)
        {
            if (!HasTriggered(ONE_TIME_EVENTS.SOUND_TOGGLE))
            {
                TrackCustom(CUSTOM_TOGGLE_SOUNT_EFFECT,
                            new string[] { "productNumber", "modelName", "pathName", "stepNumber", "state" },
                            new string[] { productNumber, modelName, pathName, stepNumber.ToString(), state.ToString().ToLower() });
                FlagTrigger(ONE_TIME_EVENTS.SOUND_TOGGLE);
            }
        }

        public void TrackCustomGhostView(string productNumber, string modelName, string pathName, int stepNumber, bool state)
        {
            if (!HasTriggered(ONE_TIME_EVENTS.GHOST_VIEW_TOGGLE))
            {
                TrackCustom(CUSTOM_TOGGLE_GHOST_VIEW,
                            new string[] { "productNumber", "modelName", "pathName", "stepNumber", "state" },
                            new string[] { productNumber, modelName, pathName, stepNumber.ToString(), state.ToString().ToLower() });
                FlagTrigger(ONE_TIME_EVENTS.GHOST_VIEW_TOGGLE);
            }
        }

        public void TrackCustomSliderWasUsed(string productNumber, string modelName, string pathName, int stepNumber)
        {
            if (!HasTriggered(ONE_TIME_EVENTS.SLIDER_USED))
            {
                TrackCustom(CUSTOM_SLIDER_USED,
                            new string[] { "productNumber", "modelName", "pathName", "stepNumber" },
                            new string[] { productNumber, modelName, pathName, stepNumber.ToString() });
                FlagTrigger(ONE_TIME_EVENTS.SLIDER_USED);
            }
        }

        public void TrackCustomSmallEopClicked(string productNumber, string modelName, string pathName, int stepNumber)
        {
            if (!HasTriggered(ONE_TIME_EVENTS.EOP_CLICKED))
            {
                TrackCustom(CUSTOM_SMALL_EOP_CLICKED,
                            new string[] { "productNumber", "modelName", "pathName", "stepNumber" },
                            new string[] { productNumber, modelName, pathName, stepNumber.ToString() });
                FlagTrigger(ONE_TIME_EVENTS.EOP_CLICKED);
            }
        }

        /// <summary>
        /// Note that debugMessage will be truncated as necessary
        /// </summary>
        public void TrackCustomMissingAsset(string productNumber, string modelName, string pathName)
        {
            // Only the four asset lists decide whether to report; custom messages alone are not
            // sent and stay stored until a later report or ClearCachedErrors.
            if (missingBricks.Count == 0 && missingDecos.Count == 0 && missingStickers.Count == 0 && missingLXFMLData.Count == 0)
            {
                return;
            }
            TrackCustom(CUSTOM_ASSET_MISSING,
                        new string[] { "productNumber", "modelName", "pathName", "debugMessage" },
                        new string[] { productNumber, modelName, pathName, PackAssetIssues(missingCustomMessages, missingBricks, missingDecos, missingStickers, missingLXFMLData) });
            // Emptying the lists after sending keeps the next report from repeating these IDs.
            ClearMissing();
        }

        /// <summary>
        /// Note that debugMessage will be truncated as necessary
        /// </summary>
        public void TrackCustomWrongAssetData(string productNumber, string modelName, string pathName)
        {
            // Same rule as for missing assets: wrongCustomMessages alone do not produce a report.
            if (wrongBricks.Count == 0 && wrongDecos.Count == 0 && wrongStickers.Count == 0 && wrongLXFMLData.Count == 0)
            {
                return;
            }
            TrackCustom(CUSTOM_ASSET_WRONG,
                        new string[] { "productNumber", "modelName", "pathName", "debugMessage" },
                        new string[] { productNumber, modelName, pathName, PackAssetIssues(wrongCustomMessages, wrongBricks, wrongDecos, wrongStickers, wrongLXFMLData) });
            ClearWrong();
        }

        /// <summary>
        /// Discards all collected issues of both kinds without sending anything.
        /// </summary>
        public void ClearCachedErrors()
        {
            ClearMissing();
            ClearWrong();
        }

        private void ClearMissing()
        {
            missingBricks.Clear();
            missingDecos.Clear();
            missingStickers.Clear();
            missingLXFMLData.Clear();
            missingCustomMessages.Clear();
        }
        
        private void ClearWrong()
        {
            wrongBricks.Clear();
            wrongDecos.Clear();
            wrongStickers.Clear();
            wrongLXFMLData.Clear();
            wrongCustomMessages.Clear();
        }

        /// <summary>
        /// Duplicates are kept, and each counts toward the total in the packed message; values
        /// outside the five cases are ignored.
        /// </summary>
        public void StoreMissingError(DATA_ISSUES_TYPE errorType, string error)
        {
            switch (errorType)
            {
                case DATA_ISSUES_TYPE.BRICK:
                    missingBricks.Add(error);
                    break;
                case DATA_ISSUES_TYPE.DECORATION:
                    missingDecos.Add(error);
                    break;
                case DATA_ISSUES_TYPE.STICKERS:
                    missingStickers.Add(error);
                    break;
                case DATA_ISSUES_TYPE.LXFML_DATA:
                    missingLXFMLData.Add(error);
                    break;
                case DATA_ISSUES_TYPE.CUSTOM:
                    missingCustomMessages.Add(error);
                    break;
            }
        }
        
        public void StoreInconsistencyError(DATA_ISSUES_TYPE errorType, string error)
        {
            switch (errorType)
            {
                case DATA_ISSUES_TYPE.BRICK:
                    wrongBricks.Add(error);
                    break;
                case DATA_ISSUES_TYPE.DECORATION:
                    wrongDecos.Add(error);
                    break;
                case DATA_ISSUES_TYPE.STICKERS:
                    wrongStickers.Add(error);
                    break;
                case DATA_ISSUES_TYPE.LXFML_DATA:
                    wrongLXFMLData.Add(error);
                    break;
                case DATA_ISSUES_TYPE.CUSTOM:
                    wrongCustomMessages.Add(error);
                    break;
            }
        }

        /// <summary>
        /// Maps the asset's runtime type to a category list; a null args or any other type records
        /// nothing.
        /// </summary>
        public void RecordMissingAssetError(Type type, AssetArgs args)
        {
            if (args != null)
            {
                if (type == typeof(BrickGeometryAsset))
                {
                    missingBricks.Add(args.ID);
                }
                else if (type == typeof(DecorationAsset))
                {
                    missingDecos.Add(args.ID);
                }
                else if (type == typeof(StickerSheetAsset))
                {
                    missingStickers.Add(args.ID);
                }
                else if (type == typeof(XmlAsset))
                {
                    // For XML data an entry is added only when queries has at least one value;
                    // with an empty or null dictionary nothing is recorded, even if args.ID is
                    // set.
                    if (args.queries != null)
                    {
                        // Iteration is over the dictionary's values, and the break stops after the
                        // first one it yields.
                        foreach (string id in args.queries.Values)
                        {
                            // Only the first query is used; args.ID takes precedence when it is set
                            string error = args.ID != "" ? args.ID : id;
                            missingLXFMLData.Add(error);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same type-to-list mapping as RecordMissingAssetError, filling the wrong-data lists that
        /// TrackCustomWrongAssetData reports.
        /// </summary>
        public void RecordWrongAssetError(Type type, AssetArgs args)
        {
            if (type == typeof(BrickGeometryAsset))
            {
                wrongBricks.Add(args.ID);
            }
            else if (type == typeof(DecorationAsset))
            {
                wrongDecos.Add(args.ID);
            }
            else if (type == typeof(StickerSheetAsset))
            {
                wrongStickers.Add(args.ID);
            }
            else if (type == typeof(XmlAsset))
            {
                if (args.queries != null)
                {
                    foreach (string id in args.queries.Values)
                    {
                        // Only the first query is used; args.ID takes precedence when it is set
                        string error = args.ID != "" ? args.ID : id;
                        wrongLXFMLData.Add(error);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds "count_errors,entries": with custom empty, bricks ["3001"] and decos ["77"], the
        /// builder becomes "B3001,D77," and the result is "2_errors,B3001,D77".
        /// </summary>
        private string PackAssetIssues(List<string> custom, List<string> bricks, List<string> decos, List<string> stickers, List<string> lxfmlData)
        {
            int errors = 0;
            string builder = "";

            // Pack custom messages first
            PackAssetList(ref builder, ref errors, custom, 'C');
            // Lists are packed in the order C, B, D, S, L, so once the limit is near, later
            // categories get space only for entries short enough to fit the remainder.
            PackAssetList(ref builder, ref errors, bricks,              'B');
            PackAssetList(ref builder, ref errors, decos,               'D');
            PackAssetList(ref builder, ref errors, stickers,            'S');
            PackAssetList(ref builder, ref errors, lxfmlData,           'L');

            // The count includes every list item, even those cut by the length limit; Substring
            // drops the trailing comma left by the last appended entry.
            return errors + DEBUG_ERROR_TAG + builder.Substring(0, builder.Length - 1);
        }

        /// <summary>
        /// builder and errors are passed by ref because the string is replaced on each append and
        /// the count must carry across the five calls.
        /// </summary>
        private void PackAssetList(ref string builder, ref int errors, List<string> list, char assetLabel)
        {
            if (list != null)
            {
                // Counted before the loop, so entries that do not fit still raise the total.
                errors += list.Count;
                foreach (var id in list)
                {
                    // The 2 covers the one-character label and the trailing comma. With builder at
                    // 230 characters, a 5-character ID gives 237 and is appended; a following
                    // 2-character ID would give 241 and ends this list.
                    if (id.Length + 2 + builder.Length > DICTIONARY_LIMIT)
                    {
                        // Stops only this list; the caller still tries the next category, where a
                        // shorter ID can still fit.
                        return;
                    }

                    // Each entry is label plus ID plus comma, so 'B' and "3001" give "B3001,".
                    builder += assetLabel.ToString() + id + ",";
                }
            }
        }

        /// <summary>
        /// Tests the event's bit; with _one_time_flags at int.MaxValue every tested bit is set.
        /// </summary>
        private bool HasTriggered(ONE_TIME_EVENTS evt) { return (_one_time_flags & (1 << (int)evt)) != 0; }
        /// <summary>
        /// Sets the bit so later HasTriggered calls for the same event return true.
        /// </summary>
        private void  FlagTrigger(ONE_TIME_EVENTS evt) { _one_time_flags |= (1 << (int)evt); }
    }
}
