using UnityEngine;

public class SceneBiomeInfo : MonoBehaviour
{
    public static SceneBiomeInfo getInstance;
    [SerializeField] private SceneBiome biome;
    public SceneBiome get => biome;

    void Awake()
    {
        getInstance = this;
    }
}
