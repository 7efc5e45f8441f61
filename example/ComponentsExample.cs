using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The reusable components that no game object of the scene calls, each used once on its own input.
/// </summary>
public static class ComponentsExample
{
	public static void Run(TextWriter output)
	{
		string data = Path.Combine(Path.GetTempPath(), "hypercube-components");
		EngineHost.GameAssembly = typeof(PoolManager).Assembly;
		EngineHost.Reset(data);

		// PoolManager: a prefab from the resources, issued, released and issued again.
		var prefab = new GameObject("Spark");
		prefab.SetActive(false);
		EngineHost.AddResource("Effects/Spark", prefab);
		GameObject spark = PoolManager.Instance.Instantiate("Effects/Spark", new Vector3(1, 2, 3), Quaternion.identity);
		Vector3 issuedAt = spark.transform.localPosition;
		PoolManager.Instance.Release(spark);
		bool reused = PoolManager.Instance.Instantiate("Effects/Spark") == spark;
		output.WriteLine("PoolManager: issued " + spark.name + " at " + issuedAt + ", released it, and got the same object back: " + reused);

		// ProgressBar: 40% of a 100 wide bar, with 5 dents.
		var barObject = new GameObject("Bar");
		RectTransform bar = barObject.AddComponent<RectTransform>();
		var dents = new GameObject("Dents").AddComponent<RectTransform>();
		dents.SetParent(bar, false);
		var progress = barObject.AddComponent<ProgressBar>();
		progress.DentsTransform = dents;
		progress.Value = 0.4f;
		output.WriteLine("ProgressBar: value 0.4 puts the right edge at " + bar.offsetMax.x + ", dents scaled by " + dents.localScale.x);

		// PoppingTextScript: a blinking colour, over 0.1 s frames.
		var popping = new GameObject("Popping");
		var text = new GameObject("Text").AddComponent<Text>();
		text.transform.SetParent(popping.transform, false);
		popping.AddComponent<PoppingTextScript>().SetColor(new Color(1, 0, 0), true);
		output.Write("PoppingTextScript: blinking");
		for (int i = 0; i < 3; i++)
		{
			EngineHost.Run(0.12f, 0.02f);
			output.Write(" " + text.color);
		}
		output.WriteLine();

		// RenderingHint: a grandchild's renderer drawn 5 after its shader's queue.
		var shared = new Material(new Shader { renderQueue = 3000 });
		var root = new GameObject("Hinted");
		var grandchild = new GameObject("Grandchild");
		var child = new GameObject("Child");
		child.transform.SetParent(root.transform);
		grandchild.transform.SetParent(child.transform);
		Renderer renderer = grandchild.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = shared;
		root.AddComponent<RenderingHint>().renderingOrder = 5;
		EngineHost.Step(0.02f);
		output.WriteLine("RenderingHint: grandchild queue " + renderer.sharedMaterial.renderQueue + ", shared material keeps " + shared.renderQueue);

		// OptimizedTextureLoader: a 256x256 sprite replaced by the 1024x1024 PNG kept as bytes in the resources.
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", "example_bg.bytes");
		File.WriteAllBytes(file, new Texture2D(1024, 1024).EncodeToPNG());
		var menu = new GameObject("Menu");
		menu.SetActive(false);
		Image image = new GameObject("Background").AddComponent<Image>();
		image.transform.SetParent(menu.transform, false);
		image.sprite = Sprite.Create(new Texture2D(256, 256) { name = "example_bg" }, new Rect(0, 0, 128, 64), new Vector2(0.5f, 0.5f));
		menu.AddComponent<OptimizedTextureLoader>();
		menu.SetActive(true);
		File.Delete(file);
		output.WriteLine("OptimizedTextureLoader: sprite now on a " + image.sprite.texture.width + "x" + image.sprite.texture.height + " texture, rect "
			+ image.sprite.textureRect.width + "x" + image.sprite.textureRect.height);
	}
}
