/*
 * Scatters a fixed number of randomly coloured orb copies across the scene once at start.
 */
using UnityEngine;

public class OrbManager : MonoBehaviour
{
    public GameObject orb;
    // Start is called before the first frame update
    void Start()
    {

        RandomOrb(8000);
        Debug.Log("++++++++++ OrbManager  " + gameObject.name);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    public void RandomOrb(int count) {
        for (int i = 0; i < count; i ++) {
            // Range on ints excludes the upper bound, so x and y fall in [-50, 50); for example,
            // 2500 gives 2500 / 5000 * 50 = 25.
            var x = Random.Range(-5000, 5000) / 5000f * 50f;
            var y = Random.Range(-5000, 5000) / 5000f * 50f;
            var orbGo = Instantiate(orb, new Vector3(x, y, 0), Quaternion.identity);
            var colorrenderer = orbGo.GetComponent<SpriteRenderer>();
            // Hue is fully random, saturation is always 1 and brightness is between 0.5 and 1.
            colorrenderer.color = Random.ColorHSV(0, 1, 1, 1, 0.5f, 1);
        }
    }
}
