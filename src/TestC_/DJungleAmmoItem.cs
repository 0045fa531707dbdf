/*
 * Makes an ammo pickup pulse its emission glow every frame through a material made from BoxMat,
 * and removes the pickup once the player touches it and the player component accepts the ammo box.
 */
using UnityEngine;
using System.Collections;

public class DJungleAmmoItem : MonoBehaviour {
    public Material BoxMat;
    public MeshRenderer[] Renderers;
    Material MatInstance;
    Color EmissionColor;

    IEnumerator Start() {
        MatInstance = new Material(BoxMat);
        EmissionColor = MatInstance.GetColor("_EmissionColor");
        float value = 0;

        while (true) {
            foreach (MeshRenderer r in Renderers) {
                r.material = MatInstance;
            }
            // PingPong over Time.time * 7.5 swings the multiplier from 0 up to 2.5 and back, so
            // the glow fades fully out and rises to 2.5 times the base emission colour.
            value = Mathf.PingPong(Time.time * 7.5f, 2.5f);
            MatInstance.SetColor("_EmissionColor", (EmissionColor * value));
            yield return new WaitForEndOfFrame();
        }
    }

    private void OnTriggerEnter(Collider other) {
        // If AmmoBoxGet returns false, the pickup stays in the scene.
        if ((other.tag == "Player") && GM_Backend.PlayerComp.AmmoBoxGet()) {
            Destroy(gameObject);
        }
    }


}
