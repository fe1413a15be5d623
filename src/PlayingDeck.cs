/*
 * Stacks its child cards into a pile whenever their number changes. Each card is tweened 0.05
 * units above the one before it and rotated 90 degrees on X from the deck's rotation. Each later
 * card takes 0.05 seconds longer.
 */
using UnityEngine;
using DG.Tweening;

public class PlayingDeck : MonoBehaviour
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
                // Stops tweens left over from an earlier layout so that two tweens never drive the
                // same card.
                child.DOKill();
                child.DOMove(this.transform.position + Vector3.up * i * 0.05f, 0.5f+(i*0.05f));
                child.DORotateQuaternion(Quaternion.Euler(this.transform.rotation.eulerAngles - Vector3.right * 90),0.5f+(i*0.05f));
                i++;
            }
        }
    }
}
