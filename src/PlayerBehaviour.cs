/*
 * Draws one networked player each frame from the entity's latest tick: score, name, skin,
 * invincibility ring, spin speed, and the whirlpool and death scale animations. Update reads the
 * tick once and passes it to each helper in a fixed order. SetAlpha fades every renderer together
 * while keeping the under-sprite at half the alpha of the others.
 */
using Next.EntityPkg;
using UnityEngine;
using TMPro;
using Services;
using AssemblyCSharp;

public class PlayerBehaviour : NetworkModel
{
    public GameObject Name;
    public GameObject Score;
    public GameObject player;
    public GameObject playerUnder;
    public GameObject outProtect;
    private SpriteRenderer playerRenderer;
    private SpriteRenderer playerUnderRenderer;
    private TextMesh scoreTextMesh;
    private TextMeshPro nameTextMesh;

    private uint count = 0;
    private void Awake()
    {
        playerRenderer = player.GetComponent<SpriteRenderer>();
        playerUnderRenderer = playerUnder.GetComponent<SpriteRenderer>();
        scoreTextMesh = Score.GetComponent<TextMesh>();
        nameTextMesh = Name.GetComponent<TextMeshPro>();
        
        Color colorUnder = playerUnderRenderer.color;
        colorUnder.a = 0.5f;
        playerUnderRenderer.color = colorUnder;
    }
    /// <summary>
    /// A finished death animation leaves the object faded and enlarged and then deactivates it, so
    /// re-enabling resets alpha and scale to start fully visible at normal size.
    /// </summary>
    void OnEnable()
    {
        SetAlpha(1);
        transform.localScale = Vector3.one;
    }

    private void Update()
    {
        UpdatePostion();
        if(entity == null || entity.GetFromTick() == null) 
        {
            return;
        }
        var tick = entity.GetFromTick();

        outProtect.SetActive(tick.invincible.Value != 0);

        // UpdateDeathAnimation runs after UpdateWhirlPoolAnimation, so when both apply in one
        // frame the death scale is the one kept.
        UpdateCount(tick);
        UpdateName(tick);
        UpdateWhirlPoolAnimation(tick);
        UpdateDeathAnimation(tick);
        UpdateItemSkin(tick);
        // Degrees per second grow with dots. The under-sprite shows only when one frame's turn
        // reaches 60 degrees; at 60 fps that needs a speed of 3600, i.e. a count of 988 or more.
        float speed = 45f + 3.6f * count;
        float rotate = speed * Time.deltaTime;
        if (rotate >= 60f) 
        {
            playerUnderRenderer.enabled = true;
            playerUnder.transform.Rotate(new Vector3(0, 0, rotate + 150f));
        } else {
            playerUnderRenderer.enabled = false;
        }
        player.transform.Rotate(new Vector3(0, 0, rotate));
    }

    private void UpdateItemSkin(Next.Packets.Entity tick)
    {
        // A tick without a texture id falls back to item 1.
        uint itemId = tick.textureId ?? 1;
        var sprite = ShopModule.GetSpriteById(itemId);
        playerRenderer.sprite = sprite;
        playerUnderRenderer.sprite = sprite;
    }
    private void UpdateCount(Next.Packets.Entity tick) 
    {
        count = tick.dots ?? 0;
        scoreTextMesh.text = count.ToString();
    }

    private void UpdateName(Next.Packets.Entity tick) 
    {
        nameTextMesh.text = tick.name;
    }

    /// <summary>
    /// Over the first 300 ms the player shrinks from 1 toward 0, then jumps to 0.2 and grows back
    /// to 1 over 250 ms; e.g. 150 ms gives 0.5, and 425 ms gives 0.2 + 0.8 * 125 / 250 = 0.6.
    /// </summary>
    private void UpdateWhirlPoolAnimation(Next.Packets.Entity tick) 
    {
        if ((tick.whirlPoolTick ?? 0) == 0) 
		{
			transform.localScale = new Vector3(1,1,1);
			return;
		}
		float time = Next.Game.Game.currentGame.world.GetReplicator().GetMsSinceTick(tick.whirlPoolTick.Value, true);
		float animTime = 300f;
		if (time < animTime) 
		{
			float scale = 1 - time / animTime;
			transform.localScale = new Vector3(scale,scale,1);
		} else {
			time -= animTime;
			float scale = 0.2f + Mathf.Min(0.8f * time / 250f, 0.8f);
            
            transform.localScale = new Vector3(scale,scale,1);
		}
    }
    /// <summary>
    /// Runs when either a death tick or the dead flag is set. Over 2000 ms the player fades out and
    /// grows to 1.5 times its size, e.g. 1000 ms gives alpha 0.5 and scale 1.25; at 2000 ms the
    /// scale is reset and the object deactivated.
    /// </summary>
    private void UpdateDeathAnimation(Next.Packets.Entity tick) 
    {
        if ((tick.animationDeadTick ?? 0) == 0 
            && (tick.dead ?? 0) ==0) {
			return;
		}
		float ms = Next.Game.Game.currentGame.world.GetReplicator().GetMsSinceTick(tick.animationDeadTick ?? 0, true);
		float maxMs = 2000;
		if (ms >= maxMs) {
			transform.localScale = new Vector3(1,1,1);
            this.gameObject.SetActive(false);
			return;
		}
		float tt = Mathf.Min(1, ms / maxMs);
        SetAlpha(1 - tt);
		transform.localScale = new Vector3(1 + tt/2, 1 + tt/2, 1);
    }

    public void SetAlpha(float alpha) 
    {
        Color colorUnder = playerUnderRenderer.color;
        colorUnder.a = alpha * 0.5f;
        playerUnderRenderer.color = colorUnder;

        Color color = playerRenderer.color;
        color.a = alpha;
        playerRenderer.color = color;

        Color colorName = nameTextMesh.color;
        colorName.a = alpha;
        nameTextMesh.color = colorName;

        Color colorScore = scoreTextMesh.color;
        colorScore.a = alpha;
        scoreTextMesh.color = colorScore;
    }

    private void SetScale(float scale) 
    {

    }

    void OnDestroy() {
        this.ClearFromEntity();
    }

}
