using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServiceCounter : PoolableMonoBehaviour
{
	public int Begun, Ended;
	public override void BeginService() { Begun++; }
	public override void EndService() { Ended++; }
}

public class ComponentsTests : EngineTest
{
	/// <summary>
	/// Registers an inactive prefab with a ServiceCounter under the path, named after the last path
	/// part, so "Items/Coin" gives "Coin". The last test registers at a path a second time and
	/// expects the pool to build from the new prefab.
	/// </summary>
	static GameObject Prefab(string path)
	{
		var prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		prefab.SetActive(false);
		prefab.AddComponent<ServiceCounter>();
		EngineHost.AddResource(path, prefab);
		return prefab;
	}

	[Fact]
	public void PoolManagerIssuesReusesAndReleases()
	{
		Prefab("Items/Coin");
		PoolManager pools = PoolManager.Instance;

		GameObject coin = pools.Instantiate("Items/Coin", new Vector3(1, 2, 3), Quaternion.identity);
		var counter = coin.GetComponent<ServiceCounter>();
		Assert.Equal("Coin(pooled)", coin.name);
		Assert.True(coin.activeInHierarchy);
		Assert.Equal(new Vector3(1, 2, 3), coin.transform.localPosition);
		Assert.Equal(1, counter.Begun);

		pools.Release(coin);
		Assert.False(coin.activeInHierarchy);
		Assert.Equal(1, counter.Ended);
		// The released coin comes back as the same object rather than a new copy, and its
		// BeginService runs again.
		Assert.Same(coin, pools.Instantiate("Items/Coin"));
		Assert.Equal(2, counter.Begun);

		// Prewarm fills the queue: the next ones issued have served once already. ReleaseAll takes back
		// the issued ones of that prefab only.
		pools.PreWarm("Items/Coin", 3);
		Prefab("Items/Gem");
		GameObject gem = pools.Instantiate("Items/Gem");
		var prewarmed = new List<GameObject>();
		for (int i = 0; i < 3; i++) prewarmed.Add(pools.Instantiate("Items/Coin"));
		Assert.All(prewarmed, o => Assert.Equal(2, o.GetComponent<ServiceCounter>().Begun));
		pools.ReleaseAll("Items/Coin");
		// The coin issued before the prewarm is taken back as well, while the gem from the other
		// prefab stays out.
		Assert.False(coin.activeInHierarchy);
		Assert.All(prewarmed, o => Assert.False(o.activeInHierarchy));
		Assert.True(gem.activeInHierarchy);

		// A lifetime releases the object after it.
		GameObject timed = pools.Instantiate("Items/Gem", Vector3.zero, Quaternion.identity, 1f);
		// The lifetime is 1 s: at 0.9 s the object is still out, and after a further 0.2 s (1.1 s
		// in all) it is back in the pool.
		EngineHost.Run(0.9f);
		Assert.True(timed.activeInHierarchy);
		EngineHost.Run(0.2f);
		Assert.False(timed.activeInHierarchy);
		// Released by hand then issued again, it is not taken back by its first lifetime.
		timed = pools.Instantiate("Items/Gem", Vector3.zero, Quaternion.identity, 1f);
		pools.Release(timed);
		Assert.Same(timed, pools.Instantiate("Items/Gem"));
		EngineHost.Run(1.1f);
		Assert.True(timed.activeInHierarchy);

		// Destroying one pool destroys its queued objects and forgets the pool: the next one is a live new
		// object of the prefab now at that path. DestroyAll destroys the issued ones too.
		pools.Destroy("Items/Coin");
		// One step runs before the null checks, so that destruction taking effect at the end of a
		// frame has happened.
		EngineHost.Step(0.01f);
		// The coin sat in the queue after ReleaseAll, so destroying its pool destroys it; timed is
		// an issued Gem and survives.
		Assert.True(coin == null);
		Assert.False(timed == null);
		// The new prefab is scaled by 2 so that an object built from it can be told apart from the
		// old coins.
		Prefab("Items/Coin").transform.localScale = new Vector3(2, 2, 2);
		GameObject fresh = pools.Instantiate("Items/Coin");
		Assert.True(fresh.activeInHierarchy);
		Assert.Equal(new Vector3(2, 2, 2), fresh.transform.localScale);
		pools.DestroyAll(true, true);
		EngineHost.Step(0.01f);
		Assert.True(timed == null);
		Assert.True(fresh == null);
		Assert.True(gem == null);
	}

	[Fact]
	public void ProgressBarMovesOffsetsWithValueAndDents()
	{
		var go = new GameObject("Bar");
		var rect = go.AddComponent<RectTransform>();
		rect.offsetMin = new Vector2(10, 0);
		var dents = new GameObject("Dents").AddComponent<RectTransform>();
		dents.SetParent(rect, false);
		dents.offsetMin = new Vector2(-4, 0);
		var bar = go.AddComponent<ProgressBar>();
		bar.DentsTransform = dents;

		bar.Value = 0.4f;
		// With offsetMin.x at 10 and Value 0.4, the bar's right offset must come out at 50.
		Assert.Equal(50f, rect.offsetMax.x, 3);
		Assert.Equal(0.3125f, dents.localScale.x, 4);
		Assert.Equal(316f, dents.offsetMax.x, 3);

		bar.NumDents = 10;
		// Going to 10 dents halves the dents' x scale (0.3125 to 0.15625) and moves their right
		// offset from 316 to 636.
		Assert.Equal(0.15625f, dents.localScale.x, 4);
		Assert.Equal(636f, dents.offsetMax.x, 3);
	}

	[Fact]
	public void RenderingHintReachesEveryDescendant()
	{
		var shared = new Material(new Shader { renderQueue = 3000 });
		var root = new GameObject("Root");
		var child = new GameObject("Child");
		var grandchild = new GameObject("Grandchild");
		child.transform.SetParent(root.transform);
		grandchild.transform.SetParent(child.transform);
		var renderer = grandchild.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = shared;
		root.AddComponent<RenderingHint>().renderingOrder = 5;

		// The hint is applied only once a frame runs.
		EngineHost.Step(0.01f);

		// The shader queue of 3000 plus the hint's order of 5 gives 3005 on the grandchild, two
		// levels below the hint.
		Assert.Equal(3005, renderer.sharedMaterial.renderQueue);
		// The renderer now holds its own copy of the material, so the shared one keeps its 3000.
		Assert.NotSame(shared, renderer.sharedMaterial);
		Assert.Equal(3000, shared.renderQueue);
	}

	[Fact]
	public void OptimizedTextureLoaderSwapsInTheLargerTexture()
	{
		byte[] png = new Texture2D(1024, 512).EncodeToPNG();
		var root = new GameObject("Menu");
		root.SetActive(false);
		Image known = ImageWith(root, "menu_tex", new Rect(100, 50, 200, 100));
		Image unknown = ImageWith(root, "no_such_tex", new Rect(0, 0, 10, 10));
		Sprite unknownSprite = unknown.sprite;

		// The file exists only inside this block, so the loader must do its work when the root is
		// activated here.
		using (ResourceFile("menu_tex.bytes", png))
		{
			root.AddComponent<OptimizedTextureLoader>();
			root.SetActive(true);
		}

		Texture2D loaded = known.sprite.texture;
		// The loaded texture is twice the 512 by 256 original, so the rect is scaled by 2: x 100
		// to 200, y 50 to 100, and width 200 to 400. The normalized pivot of 0.5 becomes 200 by
		// 100 pixels of the new 400 by 200 rect.
		Assert.Equal(1024, loaded.width);
		Assert.Equal(512, loaded.height);
		Assert.Equal(200f, known.sprite.textureRect.x);
		Assert.Equal(100f, known.sprite.textureRect.y);
		Assert.Equal(400f, known.sprite.textureRect.width);
		Assert.Equal(new Vector2(200, 100), known.sprite.pivot);
		// No file matches this texture name, so its sprite is left as it was.
		Assert.Same(unknownSprite, unknown.sprite);
		// The file is gone: the second request comes from the cache.
		Assert.Same(loaded, OptimizedTextureLoader.GetCachedTexture("menu_tex", 1024, 1024));
	}

	static Image ImageWith(GameObject root, string textureName, Rect rect)
	{
		var go = new GameObject(textureName + "_image");
		go.transform.SetParent(root.transform);
		var image = go.AddComponent<Image>();
		image.sprite = Sprite.Create(new Texture2D(512, 256) { name = textureName }, rect, new Vector2(0.5f, 0.5f));
		return image;
	}

	[Fact]
	public void SettingsComeFromTheShippedFileOrDefaults()
	{
		Assert.Equal("Runner", HyperCubeSettings.Instance.GameId);
		Assert.Equal("ca-app-pub-1000000000000001/1000000001", HyperCubeSettings.GetBannerId());

		// After the reset, Instance is read again while the settings file is replaced with null
		// content, and the test then expects DisableGPGSAutoSignIn to be true.
		EngineHost.Reset(DataPath);
		using (ResourceFile("HyperCubeResources/HyperCubeSettings.json", null))
		{
			Assert.True(HyperCubeSettings.Instance.DisableGPGSAutoSignIn);
		}
	}

	[Fact]
	public void PoppingTextBlinksThenEndsOnItsColour()
	{
		var root = new GameObject("Popping");
		var text = new GameObject("Text").AddComponent<Text>();
		text.transform.SetParent(root.transform);
		var popping = root.AddComponent<PoppingTextScript>();
		var red = new Color(1, 0, 0);

		popping.SetColor(red, true);
		Assert.Equal(red, text.color);
		EngineHost.Run(0.12f, 0.02f);
		// After each 0.12 s run, the colour has flipped between yellow and the red that was set.
		Assert.Equal(new Color(1, 1, 0), text.color);
		EngineHost.Run(0.12f, 0.02f);
		Assert.Equal(red, text.color);
		EngineHost.Run(0.12f, 0.02f);
		Assert.Equal(new Color(1, 1, 0), text.color);

		popping.SetColor(red, false);
		// With blinking off, the text settles on the set colour.
		EngineHost.Run(0.3f, 0.02f);
		Assert.Equal(red, text.color);
	}
}
