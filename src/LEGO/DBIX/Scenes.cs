/*
 * Scene names kept as read-only strings in one shared place, so every reference to a scene uses
 * the same spelling.
 */
using UnityEngine;

namespace LEGO.DBIX
{
    public static class Scenes
    {
        public static readonly string SCENE_ENTRY_LL = "EntryPoint_LL";
        public static readonly string SCENE_INTEGRATION_HUB = "IntegrationHub";
        public static readonly string SCENE_ENTRY_DBIX = "MainScene";
        public static readonly string SCENE_ENTRY_JAWS = "EntryPoint_JAWS";

        public static readonly string SCENE_DBIX_MAIN = "DBIXMain";
        public static readonly string SCENE_DBIX_CYP = "DBIX_CYP";
    }
}
