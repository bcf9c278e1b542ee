/*
 * Fills the start-screen background with 100 randomly placed, randomly coloured orbs and one
 * whirlpool at a fixed spot, all instantiated as children of this object.
 */
using UnityEngine;

public class StartUIBackground : MonoBehaviour
{
    public GameObject whirlPool;
    public GameObject orb;

    /// <summary>
    /// A shared position reused by both methods; only x and y are overwritten, so z stays 0.2.
    /// </summary>
    Vector3 pos = new Vector3(0f, 0f, 0.2f);
    Vector3 orbScale = new Vector3(15f, 15f, 1f);
    Vector3 whirlScale = new Vector3(4f, 4f, 1f);

    // Use this for initialization
    void Start()
    {
        RandomOrb(100);
        CreateWhirlPool();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void RandomOrb(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            // 随机生成球怍
            pos.x = (Random.Range(-5000, 5000) / 5000f) * 480;
            // Integer Range excludes 5000, so x falls in [-480, 480) and y in [-270, 270).
            pos.y = (Random.Range(-5000, 5000) / 5000f) * 270;
            GameObject orbObj = Instantiate(orb, transform);
            orbObj.transform.localPosition = pos;
            orbObj.transform.localScale = orbScale;
            // 随机给球怍赋予一个饱和度和亮度较高的颜色作为自己的颜色 
            orbObj.GetComponent<SpriteRenderer>().color = Random.ColorHSV(0f, 1f, 1f, 1f, 0.5f, 1f);
        }
    }

    public void CreateWhirlPool()
    {
        pos.x = 300f;
        pos.y = -150f;
        GameObject whirlPoolObj = Instantiate(whirlPool, transform);
        whirlPoolObj.transform.localPosition = pos;
        whirlPoolObj.transform.localScale = whirlScale;
    }
}
