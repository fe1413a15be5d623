/*
 * Lays out its child cards in a row centred on the hand and tilts them to 30 degrees on X. Every
 * card is re-tweened whenever the child count changes.
 */
using DG.Tweening;
using UnityEngine;

public class PlayingHand : MonoBehaviour
{
    int CurrentNumberOfChidren;
    int NumberOfChidren;
    void Start()
    {
        CurrentNumberOfChidren = transform.childCount;
        NumberOfChidren = transform.childCount;
    }

    private void Update()
    {
        CurrentNumberOfChidren = this.transform.childCount;
        if (CurrentNumberOfChidren != NumberOfChidren)
        {
            NumberOfChidren = CurrentNumberOfChidren;
            var i = 0;
            foreach (Transform child in this.transform)
            {
                child.DOKill();

                // Each card sits i * 2.6 minus 1.3 * (n - 1) along the hand's right axis; for 3
                // cards that gives -2.6, 0 and 2.6, centred on the hand.
                child.DOMove(this.transform.position + this.transform.right * (i % CurrentNumberOfChidren) * 2.6f + this.transform.right * -1.3f * (CurrentNumberOfChidren - 1), 0.5f+(i*0.05f));
                child.DOLocalRotateQuaternion(Quaternion.Euler(30, this.transform.localRotation.y, 0), 0.5f + (i * 0.05f));

                i++;
            }
        }
    }
}
