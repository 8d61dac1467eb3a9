/*
 * Floating score label: it rises 20 units per second and destroys its GameObject after 2 seconds;
 * Text reads and writes the TextMesh on the same object.
 */
using UnityEngine;

class PointText : MonoBehaviour
{
    float lifetime = 2;

    void Update()
    {
        lifetime -= Time.deltaTime;
        if (lifetime < 0)
        {
            Destroy(gameObject);
        }
        else
        {
            transform.position += Vector3.up * Time.deltaTime * 20;
        }
    }

    public string Text
    {
        get { return GetComponent<TextMesh>().text; }
        set { GetComponent<TextMesh>().text = value; }
    }
}
