/*
 * Shows or hides this component's game object by a running count: ActivateOne raises the count and
 * shows the object, and DeactivateOne lowers it and hides the object once it reaches zero or
 * below.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActiveChildConroller : MonoBehaviour
{
    private int count = 0;
    /// <summary>
    /// Starts true, so the object counts as shown until a DeactivateOne brings the count to zero or
    /// below.
    /// </summary>
    private bool isActive = true;

    public void ActivateOne()
    {
        this.count++;

        if(!this.isActive)
        {
            this.GetComponent<LayoutElement>().gameObject.SetActive(true);
            this.isActive = true;
        }
    }

    public void DeactivateOne()
    {
        this.count--;

        if(this.count <= 0 && this.isActive)
        {
            this.GetComponent<LayoutElement>().gameObject.SetActive(false);
            this.isActive = false;
        }
    }
}
