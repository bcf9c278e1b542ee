/*
 * Pushes outline settings to the sprite's material through a property block, once on Awake (also
 * in the editor) and again whenever SetOutline changes them.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteOutline : MonoBehaviour {

	private SpriteRenderer spriteRenderer;
	[SerializeField]
	private Color color = Color.white;
	[Range(0, 16)]
	[SerializeField]
	private int outlineSize = 1;

	private void Awake() {
		spriteRenderer = GetComponent<SpriteRenderer>();
		UpdateOutline(true);
	}

	/// <summary>
	/// Reading the current block first keeps other per-renderer overrides. Size is divided by 32,
	/// so the Inspector range 0–16 maps to 0–0.5, e.g. 4 gives 0.125.
	/// </summary>
	private void UpdateOutline(bool enable) {
		MaterialPropertyBlock mpb = new MaterialPropertyBlock();
		spriteRenderer.GetPropertyBlock(mpb);
		mpb.SetFloat("_Outline", enable ? 1f : 0f);
		mpb.SetColor("_OutlineColor", color);
		mpb.SetFloat("_OutlineSize", outlineSize / 32f);
		spriteRenderer.SetPropertyBlock(mpb);
	}

	/// <summary>
	/// Returns early when nothing changed, so repeated calls with the same values do not rewrite
	/// the property block.
	/// </summary>
	public void SetOutline(Color color, int outlineSize) {
		if (color == this.color && this.outlineSize == outlineSize) 
		{
			return;
		}
		this.color = color;
		this.outlineSize = outlineSize;
		UpdateOutline(true);
	}
	public void SetOutline(int outlineSize) {
		if (this.outlineSize == outlineSize) 
		{
			return;
		}
		this.outlineSize = outlineSize;
		UpdateOutline(true);
	}

}
