using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class PaneShuffler
{
    int[] mapping;
    int[] reverseMapping;

    Rect[] unshuffledCameraRects;

    public PaneShuffler(int paneCount)
    {
        mapping = new int[paneCount];
        reverseMapping = new int[paneCount];
        unshuffledCameraRects = new Rect[paneCount];

        // set up the unshuffled rects for each pane
        for (int i = 0; i < unshuffledCameraRects.Length; i++)
        {
            // Cameras "Camera 0" to "Camera n-1" must exist here, and their current rects become
            // the unshuffled layout.
            unshuffledCameraRects[i] = GameObject.Find("Camera " + i).camera.rect;
        }

        // set up the mappings and the cameras
        Reset();
    }

    void Reset()
    {
        for (int i = 0; i < mapping.Length; i++)
        {
            mapping[i] = i;
            GameObject.Find("Camera " + i).camera.rect = unshuffledCameraRects[i];
        }
        UpdateReverseMapping();
    }

    // converts a screen pane position to a real pane index
    public int ScreenPaneToRealPane(int screenPane)
    {
        return mapping[screenPane];
    }

    public int RealPaneToScreenPane(int realPane)
    {
        return reverseMapping[realPane];
    }

    public void ShufflePanes()
    {
        // Starting from the identity and unshuffled rects keeps shuffles from compounding, since
        // UpdateCameras reads the current rects.
        Reset();
        ShuffleMapping();
        UpdateCameras();
    }

    public void UnshufflePanes()
    {
        Reset();
        UpdateCameras();
    }

    // shuffles the pane mappings
    void ShuffleMapping()
    {
        for (int i = mapping.Length - 1; i > 0; i--)
        {
            // The upper bound is exclusive, so an element never swaps with itself and every pane
            // leaves its own position when there are two or more.
            int swapIndex = Random.Range(0, i);

            // swap i and swapIndex
            int tmp = mapping[i];
            mapping[i] = mapping[swapIndex];
            mapping[swapIndex] = tmp;
        }

        UpdateReverseMapping();
    }

    void UpdateReverseMapping()
    {
        // the index in the mapping is the actual pane index
        // the value in the mapping is the screen pane position
        // reverseMapping goes from the actual pane index (value) to the screen pane position (index)
        for (int i = 0; i < mapping.Length; i++)
        {
            reverseMapping[mapping[i]] = i;
        }
    }

    /// <summary>
    /// Updates the cameras with the mapping (which was shuffled)
    /// </summary>
    void UpdateCameras()
    {
        // save all the rects in a temp array
        Rect[] tempRects = new Rect[mapping.Length];

        // A temp array is needed because rects are read from other cameras before any are written.
        // With mapping [1,2,0] and reverse [2,0,1], Camera 0 takes pane 2's rect.
        for (int i = 0; i < mapping.Length; i++)
        {
            String cameraName = "Camera " + reverseMapping[i];
            GameObject go = GameObject.Find(cameraName);
            if(go == null)
            {
                Debug.LogError("Couldn't find camera: " + cameraName);
            }
            else
            {
                var cam = go.camera;
                tempRects[i] = cam.rect;
            }
        }

        for (int i = 0; i < mapping.Length; i++)
        {
            GameObject go = GameObject.Find("Camera " + i);
            if(go == null)
            {
                Debug.LogError("Couldn't find camera: " + "Camera " + i);
                continue;
            }

            var cam = go.camera;
            cam.rect = tempRects[i];
        }
    }
}
