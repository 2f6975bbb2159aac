/*
 * Lets a button open a native file picker filtered to .png and shows the picked image in the
 * output RawImage. Start wires OnClick to the Button's click event, and OnClick starts a coroutine
 * that loads the first picked file and assigns its texture.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using SFB;
using System;


[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileImage : MonoBehaviour, IPointerDownHandler
{
    #region  UNITY

    public RawImage output;

    #endregion

    #region PUBLIC

    //New UI OnClick Event can send pointer events!
    public void OnPointerDown(PointerEventData eventData)
    {

    }

    #endregion

    #region PRIVATE

    void Start()
    {
        this.GetComponent<Button>().onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        var paths = StandaloneFileBrowser.OpenFilePanel("Title", "", ".png", false);
        // With no file picked the array is empty and nothing is loaded.
        if (paths.Length > 0)
        {
            // WWW loads by URL, so the filesystem path is turned into an absolute file URI first.
            StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
        }
    }

    private IEnumerator OutputRoutine(string url)
    {
        using (var loader = new WWW(url))
        {
            // Yielding the loader waits until the download finishes, so reading texture on the
            // next line sees the loaded image.
            yield return loader;
            output.texture = loader.texture;
        }
    }

    #endregion

}
