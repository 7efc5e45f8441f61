using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine.UI;

// Can load and cache BMP directly from textAsset instead of Texture2D, save 10+ MB of memory
// Reduce quality of everything but background
// Allow to easily resize and cache textures if needed
public class OptimizedTextureLoader : MonoBehaviour
{
	/// <summary>
	/// Caches by resource name, including null for a missing resource, so each name is loaded at
	/// most once and the first requested size wins.
	/// </summary>
	private static Dictionary<string, Texture2D> _imgs = new Dictionary<string, Texture2D>();
	public static Texture2D GetCachedTexture(string ressourceName, int sizeX, int sizeY)
	{
		Texture2D tex = null;
		if (!_imgs.TryGetValue(ressourceName, out tex))
		{
			var textureRessource = Resources.Load<TextAsset>(ressourceName);
			if (textureRessource != null)
			{
				// LoadImage resizes the texture to the image's own dimensions. With
				// markNonReadable true it also drops the CPU copy.
				tex = new Texture2D(sizeX, sizeY, TextureFormat.RGBA32, false);
				tex.filterMode = FilterMode.Bilinear;
				tex.LoadImage(textureRessource.bytes, true);
				Resources.UnloadAsset(textureRessource);
			}
			_imgs[ressourceName] = tex;
		}
		return tex;
	}

	void Awake()
	{
		List<Image> all = new List<Image>();
		this.gameObject.GetComponentsInChildren<Image>(true, all);

		foreach (var img in all)
		{
			var sprite = img.sprite;
			if (sprite == null)
			{
				continue;
			}

			var tex = sprite.texture;
			if (tex == null)
			{
				continue;
			}

			// Load a new texture from a bmp
			// Create a new sprite
			// Replace sprite in Image

			// new sprite should use same rect, but change texture/scale rect

			// only load backgrounds in HD for now
			Texture2D newTex = GetCachedTexture(tex.name, 1024, tex.name.StartsWith("bg_") ? 2048 : 1024);
			if (newTex == null)
			{
				continue;
			}

			// Scales the sprite rect to the new texture. Going from 512 to 1024 wide gives factor
			// 2, so rect x 100 becomes 200.
			float xScaleFactor = 1.0f * newTex.width / tex.width;
			float yScaleFactor = 1.0f * newTex.height / tex.height;
			float newRectX = sprite.textureRect.x * xScaleFactor;
			float newRectY = sprite.textureRect.y * yScaleFactor;
			float newRectW = sprite.textureRect.width * xScaleFactor;
			float newRectH = sprite.textureRect.height * yScaleFactor;
			var newSprite = Sprite.Create(
				newTex,
				new Rect(newRectX, newRectY, newRectW, newRectH),
				new Vector2(sprite.pivot.x / sprite.textureRect.width, sprite.pivot.y / sprite.textureRect.height));

			img.sprite = newSprite;

		}
	}
}
