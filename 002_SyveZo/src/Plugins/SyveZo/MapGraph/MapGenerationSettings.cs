/*
 * Holds map generation parameters as a Unity asset created from the Settings/MapGeneration menu,
 * with nested serializable types for per-type interest and fill point settings and for side-sum
 * ranges. Every property uses a serialized backing field with a private setter, so values come
 * from the Inspector and code only reads them; POISettings.MaxCount is the one exception, with a
 * public setter. TextureSize combines the grid size with the fixed MapResolution to give the pixel
 * size of the generated map.
 */
using System.Collections.Generic;
using Plugins.SyveZo.MapGraph.DataSets;
using UnityEngine;

namespace Plugins.SyveZo.MapGraph
{
    [CreateAssetMenu(fileName = "NewMapGenerationSettings", menuName = "Settings/MapGeneration")]
    public class MapGenerationSettings : ScriptableObject
    {
        [field: SerializeField]
        [field: Header("Количество минимальных комнат по горизонтали и вертикали (сетка)")]
        public int RoomsGridSize { get; private set; } = 6;
        [field: SerializeField]
        [field: Header("Максимальный размор комнаты, в минимальных комнатах")]
        public Vector2Int RoomsMaxSize { get; private set; } = new(3, 3);
        [field: SerializeField]
        [field: Header("Отступ между комнатами на текстуре")]
        public int MapMargin { get; private set; } = 2;
        [field: SerializeField]
        [field: Header("Суммы сторон комнат для дополнительных точек заполнения")]
        public List<POFSidesSettings> POFExtraSize { get; private set;}
        [field: SerializeField]
        [field: Header("Количество точек интереса на карте")]
        public int POICount { get; private set; } = 3;
        [field: SerializeField]
        [field: Header("Сумма сторон комнаты для дополнительной точки интереса")]
        public int POIExtraSize { get; private set; } = 5;
        [field: SerializeField]
        [field: Header("Настройки точек интереса")]
        public List<POISettings> POISettingses {get; private set;}
        [field: SerializeField]
        [field: Header("Настройки точек заполнения")]
        public List<POFSettings> POFSettingses {get; private set;}
        [field: SerializeField]
        [field: Header("Настройки точек босса")]
        public Sprite BossSprite {get; private set;}
        /// <summary>
        /// Each grid cell spans MapResolution pixels along each axis, so the default RoomsGridSize
        /// of 6 gives 6 * 30 = 180, a 180×180 texture.
        /// </summary>
        public Vector2Int TextureSize => new (RoomsGridSize * MapResolution, RoomsGridSize * MapResolution);
        /// <summary>
        /// Pixels per grid cell on each axis. Because it is const, it is not serialized and cannot
        /// differ between assets.
        /// </summary>
        public const int MapResolution = 30;

        [System.Serializable]
        public class POISettings
        {
            [field: SerializeField]
            [field: Header("Тип точки интереса")]
            public POIKeyStorage POIType { get; private set; }
            [field: SerializeField]
            [field: Header("Иконка точки интереса на карте комнат")]
            public Sprite Icon { get; private set; }
            /// <summary>
            /// Unlike the other properties here, the setter is public, so code can change this
            /// count on the loaded settings object.
            /// </summary>
            [field: SerializeField]
            [field: Header("Максимальное количество данных точек на карте")]
            public int MaxCount { get; set; }
            
            /// <summary>
            /// Lets code build an entry with type, icon and count set in one call.
            /// </summary>
            public POISettings(POIKeyStorage poiType, Sprite icon, int maxCount)
            {
                POIType = poiType;
                Icon = icon;
                MaxCount = maxCount;
            }
        }
        [System.Serializable]
        public class POFSettings
        {
            [field: SerializeField]
            [field: Header("Тип точки заполнения")]
            public POFKeyStorage POFType { get; private set; }
            
        }
        [System.Serializable]
        public struct POFSidesSettings
        {
            [Header("Суммы сторон от и до включительно")]
            public Vector2 Sides;
            [Header("Случайное количество точек интереса при данной сумме сторон")]
            public Vector2 Count;
        }
    }
}
