/*
 * Lifts a clicked piece to the upper area. A click on a collider tagged "cook" stores it in mb and
 * sets isMoving, and from then on Update tweens mb toward (0, 300, -1) and reparents it under
 * UPBoxCook. Only the first such click makes the collider solid and retags it "cookup".
 */
using UnityEngine;
using DG.Tweening;

public class GamesManage : MonoBehaviour
{
    public GameObject UPBoxCook;

    private int clickNum = 0;

    public bool isMoving = false;

    public GameObject mb;

    // Use this for initialization
    void Start()
    {
        clickNum = 0;
        isMoving = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null && hit.collider.transform.tag == "cook")
            {
                clickNum++;

                if (clickNum == 1)
                {
                    hit.collider.GetComponent<PolygonCollider2D>().isTrigger = false;

                    hit.collider.tag = "cookup";
                }

                mb = hit.collider.gameObject;



                isMoving = true;

            }
        }

        // While isMoving stays set, a new 0.1 s tween to the same point starts every frame, and
        // each completion reparents mb again.
        if (isMoving)
        {

            mb.transform.DOMove(new Vector3(0, 300, -1), 0.1f).OnComplete(delegate ()
            {
                mb.transform.parent = this.UPBoxCook.transform;
            });

        }

    }
}
