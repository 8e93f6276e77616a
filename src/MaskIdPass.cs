/*
 * Pass copies this object's maskId into the linked DialogueSystem's playerCurrentMaskId, replacing
 * any earlier value.
 */
using UnityEngine;

public class MaskIdPass : MonoBehaviour
{
    public string maskId;
    public DialogueSystem dialogueSystem;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void Pass()
    {
        dialogueSystem.playerCurrentMaskId = maskId;
    }
}
