/*
 * Keeps one biome, loads BiomeData deserialized from JSON into it and shares it with the
 * PipelineRequester instance, which generateForest initializes with that biome.
 */
using Newtonsoft.Json;
using UnityEngine;

public class WorldBuilder : MonoBehaviour
{
    public static WorldBuilder getInstance;
    public TilePlacement currentBiome;

    void Awake()
    {
        getInstance = this;
    }

    public void generateForest()
    {
        PipelineRequester.getInstance.init(currentBiome);
    }

    public void LoadBiomeData(string json)
    {
        currentBiome.LoadBiomeData(JsonConvert.DeserializeObject<BiomeData>(json));
        PipelineRequester.getInstance.currentBiome = currentBiome;
    }
}
