/*
 * Checks the avatar and sprite store calls against the local services app that `HostTest` starts
 * once per process. `Call` turns a coroutine with a callback into a plain return value by running
 * the engine until the work is done. The avatar test creates and deletes its own record, and the
 * sprite generator test posts avatars before the scene loads so it can list them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServicesTests : HostTest
{
    /// <summary>
    /// Starts the coroutine on the given `MonoBehaviour`, settles the engine and returns what the
    /// callback stored; if the callback never runs, this returns default(T).
    /// </summary>
    static T Call<T>(MonoBehaviour runner, Func<Action<T>, IEnumerator> call)
    {
        T result = default;
        runner.StartCoroutine(call(r => result = r));
        Engine.Settle();
        return result;
    }

    [Fact]
    public void AvatarCallsSaveGetListAndDeleteAgainstTheStore()
    {
        Scene();
        var api = Get<AvatarAPIHandler>("SpriteGenerator");
        // A fresh owner per run keeps records that earlier runs left in the store out of the owner
        // listing.
        var owner = "owner-" + Guid.NewGuid();
        var id = Call<AvatarAPIHandler.AvatarId>(api, cb => api.SaveAvatar(owner, "avatar data", cb)).id;
        Assert.Equal("avatar data", Call<AvatarAPIHandler.AvatarData>(api, cb => api.GetAvatarData(id, cb)).data);
        // The full listing comes back as a raw string, so the id is searched for with its quotes.
        Assert.Contains("\"" + id + "\"", Call<string>(api, api.GetAvatarIds));
        Assert.Equal(new[] { id }, Call<List<AvatarAPIHandler.AvatarId>>(api, cb => api.GetAvatarIdsOf(owner, cb)).Select(a => a.id));
        Assert.True(Call<bool>(api, cb => api.DeleteAvatar(id, cb)));
        Assert.Null(Call<AvatarAPIHandler.AvatarData>(api, cb => api.GetAvatarData(id, cb)));
        // A second delete of the same id reports false.
        Assert.False(Call<bool>(api, cb => api.DeleteAvatar(id, cb)));
    }

    [Fact]
    public async Task SpriteGeneratorListsTheOwnersAvatarsAndSelectsTheClickedOne()
    {
        using var http = new HttpClient();
        // Both avatars are stored for owner "1234" before the scene is built, because the sprite
        // generator lists them when it starts.
        for (int i = 0; i < 2; i++)
            (await http.PostAsync(ServicesUrl + "https://spritesheet-holder.velverex.studio/avatar",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["owner"] = "1234", ["data"] = "avatar " + i }))).EnsureSuccessStatusCode();
        Scene();
        var buttons = Host.Find("SpriteGenerator").GetComponentsInChildren<AvatarButton>();
        Assert.True(buttons.Length >= 2);
        // The press is expected to reach the first button; it becomes the only one selected and
        // shows the "selected" sprite.
        Do("press SpriteGenerator/AvatarButton(Clone)");
        Assert.True(buttons[0].selected);
        Assert.Equal("selected", buttons[0].GetComponent<Image>().sprite.name);
        Assert.All(buttons.Skip(1), b => Assert.False(b.selected));
        Assert.Equal("unselected", buttons[1].GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void SpriteStoreKeepsWhatIsSavedAndAnswersNullForUnknownIds()
    {
        Scene();
        AIDB.SpriteId saved = null;
        AIDB.getInstance.SaveSprite("1234", "data:image/png;base64,AAAA", 1, 8, 4, s => saved = s);
        Engine.Settle();
        List<AIDB.SpriteId> ids = null;
        // `unknown` starts as a non-null object, so the null check below proves that the callback
        // ran and passed null.
        AIDB.SpriteData data = null, unknown = new AIDB.SpriteData();
        AIDB.getInstance.GetSpriteIDs(l => ids = l);
        AIDB.getInstance.GetSpriteData(saved.id, d => data = d);
        AIDB.getInstance.GetSpriteData("unknown", d => unknown = d);
        Engine.Settle();
        Assert.Contains(saved.id, ids.Select(i => i.id));
        // The data string and the dimensions come back exactly as they were saved.
        Assert.Equal(("data:image/png;base64,AAAA", 8, 4), (data.data, data.width, data.height));
        Assert.Null(unknown);
    }
}
