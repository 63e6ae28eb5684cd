/*
 * Picks the active screen pane each frame from either gaze data or the mouse. Start computes the
 * snap points, then opens a TCP command and data connection to the local tracker, plus a UDP
 * socket for camera images. While a stage is running, Update reads one gaze record, normalizes it
 * to the window, snaps it if it lies in the already selected pane, averages it with the last four
 * samples, and writes the resulting pane index to StageController.SelectedScreenPane. A read
 * failure switches to the mouse, and five seconds without valid gaze triggers the pause menu.
 */
using UnityEngine;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System;
using System.Globalization;

/// Handles eye tracker connection, eye tracking data parsing, and mouse override.
public class EyeTrackerController : MonoBehaviour
{
    const int ServerPort = 4242;
    const int UDPServerPort = 4244;
    const string ServerAddr = "127.0.0.2";   
    const int ArraySize = 5;
    const int ninePaneCount = 9;
    const int fourPaneCount = 4;
    const int twoPaneCount = 2;
    const int onePaneCount = 1;
    /// <summary>
    /// Kept just under 0.5 so the farthest snap point is 0.98. With 0.5 it would be 1.0, and
    /// (int)(1.0 × 2) or (int)(1.0 × 3) would index past the end of the pane tables.
    /// </summary>
    const float halfNormalizedScreen = 0.49f;
    public bool usingEyeTracker;
    public bool activeUDPClient;
    private byte[] buffer = new byte[4096];
    private int [,] ninePanes = new int[3, 3] { { 0, 1, 2 }, { 3, 4, 5 }, { 6, 7, 8 } };
    private int [,] fourPanes = new int[2, 2] { { 0, 1},
                                                { 2, 3} };
    private int [] twoPanes = new int[2] { 0, 1};
    private Vector2 [,] weightedEyePositionNinePanes;
    private Vector2 [,] weightedEyePositionFourPanes;
    private Vector2 [] weightedEyePositionTwoPanes;
    /// <summary>
    /// Ring buffer of the last ArraySize normalized samples, where averageIndex is the slot the
    /// next sample overwrites. Entries start at zero, so the first four averages are pulled toward
    /// the top-left corner.
    /// </summary>
    float[] arrayX = new float[ArraySize];
    float[] arrayY = new float[ArraySize];
    private int averageIndex;
    /// <summary>
    /// Weak, so this controller, which outlives scenes, does not keep a stage's controller alive.
    /// </summary>
    private System.WeakReference stageControllerRef;
    private string incomingData = string.Empty;    
    private int startIndex;
    private int endIndex;
    private TcpClient gp3Client;
    private NetworkStream dataFeed;
    private StreamWriter dataWrite;
    private UdpClient udpClient;
    public string checkCal = string.Empty;
    private IPEndPoint groupEP;
	byte[] receive_byte_array;
    byte [] image_data;
    bool refreshImage;
    public float startTime;
    public float endTime;
    private float lastUpdateTime;
    public StageController StageController
    {
        get { return stageControllerRef == null ? null : (StageController)stageControllerRef.Target;  }
        set { stageControllerRef = new System.WeakReference(value); }       
    }
    /// <summary>
    /// Walks a 3×3 grid with x = 0.49·i (column) and y = 0.49·j (row). Every cell fills the
    /// nine-pane table at [j, i]. The four corner cells fill the four-pane table with index 2
    /// shifted to 1, so [1, 0] gets (0, 0.98). The middle-row cells of columns 0 and 2 give
    /// two-pane x values 0 and 0.98, with y left at 0. Each snap point stays inside its own pane;
    /// for example, 0.98 × 3 = 2.94 is still column 2.
    /// </summary>
    private void InitializeWeightedEyePositions()
    {
        float x = 0;
        float y = 0;

        for (int i = 0; i < 3; i++)
        {
            for ( int j = 0; j < 3; j++)
            {                
                if (i != 1 && j == 1)
                {
                    if (i == 2)
                    {
                        weightedEyePositionTwoPanes[i - 1].x = x;
                    }
                    else
                    {
                        weightedEyePositionTwoPanes[i].x = x;
                    }
                }
                else if (i != 1 && j != 1)
                {
                    if (i == 2 && j == 2)
                    {
                        weightedEyePositionFourPanes[j-1, i-1].x = x;
                        weightedEyePositionFourPanes[j - 1, i - 1].y = y;                        
                    }
                    else if (i == 2)
                    {
                        weightedEyePositionFourPanes[j, i - 1].x = x;
                        weightedEyePositionFourPanes[j, i - 1].y = y;
                    }
                    else if (j == 2)
                    {
                        weightedEyePositionFourPanes[j - 1, i].x = x;
                        weightedEyePositionFourPanes[j - 1, i].y = y;
                    }
                    else
                    {
                        weightedEyePositionFourPanes[j, i].x = x;
                        weightedEyePositionFourPanes[j, i].y = y;
                    }
                }
                weightedEyePositionNinePanes[j, i].x = x;
                weightedEyePositionNinePanes[j, i].y = y;                
                y += halfNormalizedScreen;
            }
            x += halfNormalizedScreen;
            y = 0;
        }

    }

	/// <summary>
	/// Only Windows player, Windows editor and macOS player builds try the tracker. Elsewhere, or
	/// when connecting or sending the first commands throws, usingEyeTracker ends false and Update
	/// uses the mouse. The SET commands enable the stream fields that GetEyeTrackerData parses.
	/// </summary>
	public void CreateEyeTrackerConnection()
	{        
        if (Application.platform == RuntimePlatform.WindowsPlayer || 
      	    Application.platform == RuntimePlatform.WindowsEditor ||  
      	    Application.platform == RuntimePlatform.OSXPlayer)
        {   
			try
			{
				gp3Client = new TcpClient(ServerAddr, ServerPort);
                usingEyeTracker = true;
				dataFeed = gp3Client.GetStream();
				dataWrite = new StreamWriter(dataFeed);
				dataWrite.Write("<SET ID=\"ENABLE_SEND_TIME\" STATE=\"1\" />\r\n");
				dataWrite.Write("<SET ID=\"ENABLE_SEND_POG_FIX\" STATE=\"1\" />\r\n");
				dataWrite.Write("<SET ID=\"ENABLE_SEND_CURSOR\" STATE=\"1\" />\r\n");
		     	dataWrite.Write("<SET ID=\"ENABLE_SEND_DATA\" STATE=\"1\" />\r\n");
				dataWrite.Flush();         		
			}
			catch (Exception)
			{
                Debug.Log("Exception when trying to create TCP client");
				usingEyeTracker = false;
			}
            // creating a second connection for image retrieval
            if (usingEyeTracker)
            {
                try
                {
                    // Binds UDPServerPort, the same port the IMAGE_TX command below asks images to
                    // be sent to. This is only attempted after TCP succeeded, because the command
                    // travels over dataWrite.
                    groupEP = new IPEndPoint(IPAddress.Any, UDPServerPort);                    
                    udpClient = new UdpClient(UDPServerPort);
                    udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);                    
                    dataWrite.Write("<SET ID=\"IMAGE_TX\" ADDRESS=\"127.0.0.1\" PORT=\"4244\" />\r\n");
                    dataWrite.Flush();
                    activeUDPClient = true;
                    Debug.Log("Created UDP Client!!!!!!!!!!!!!!");
                }
                catch (Exception)
                {
                    Debug.Log("Exception when trying to create UDP client");
                    activeUDPClient = false;
                }
            }
        }
        else
        {
            usingEyeTracker = false;
        }
    }	
    void Start ()
    {
        weightedEyePositionNinePanes = new Vector2[3, 3];
        weightedEyePositionFourPanes = new Vector2[2, 2];
        weightedEyePositionTwoPanes = new Vector2[2];
        InitializeWeightedEyePositions();
        CreateEyeTrackerConnection();
        lastUpdateTime = Time.time;
    }

    // This method averages the incoming eye coordinates for every frame.
    Vector2 AverageEyePosition(Vector2 eyePosition)
    {
        // The new sample overwrites the oldest slot, the index wraps after slot 4, and the result
        // is the mean of all five slots. Example: four slots at 0.98 and a new 0.1 give (4 × 0.98
        // + 0.1) / 5 = 0.804.
        float avgsumX = 0.0f;
        float avgsumY = 0.0f;

        arrayX[averageIndex] = eyePosition.x;   //new value
        arrayY[averageIndex] = eyePosition.y;   //new value

        // set averageIndex to the array position that is about to be gone.
        if (averageIndex == 4)
        {
            averageIndex = 0;
        }
        else
        {
            averageIndex++;
        }

        for (int i = 0; i < ArraySize; i++)
        {
            avgsumX += arrayX[i];
            avgsumY += arrayY[i];
        }
        avgsumX /= ArraySize;
        avgsumY /= ArraySize;

        eyePosition.x = avgsumX;
        eyePosition.y = avgsumY;

        return eyePosition;
    }
    /// <summary>
    /// Returns (column, row, pane index) for a point in [0, 1). For four or nine panes the point is
    /// scaled by the square root of the count, so (0.7, 0.2) with nine panes gives column 2, row 0
    /// and pane 2. With two panes only x is used, split at 0.5. Callers keep coordinates below 1.
    /// </summary>
    Vector3 GetPane(float x, float y)
    {
        int xPane;
        int yPane;
        Vector3 paneData;
        if (StageController.PaneCount > twoPaneCount)
        {
            float squareRoot = (float)System.Math.Sqrt(StageController.PaneCount);
            xPane = (int)(x * squareRoot);
            yPane = (int)(y * squareRoot);

            if (StageController.PaneCount == fourPaneCount)
            {
                paneData.z = fourPanes[yPane, xPane];
            }
            else
            {
                paneData.z = ninePanes[yPane, xPane];
            }
        }
        else
        {
            xPane = (int)(x * 2);
            yPane = 0;
            paneData.z = twoPanes[xPane];            
        }
        paneData.x = xPane;
        paneData.y = yPane;
        
        return paneData;
    }
    
    /// <summary>
    /// Returns the gaze as fractions of the desktop, or (-1, -1) for a line that is not a record or
    /// is marked invalid. Bytes already waiting are discarded first, then ReadByte blocks until a
    /// full CRLF-terminated line arrives. A missing field or an unparsable number throws, and
    /// Update handles that like a lost connection.
    /// </summary>
    Vector2 GetEyeTrackerData() 
    {
        int data;      
        Vector2 eyeData;
        eyeData.x = -1;
        eyeData.y = -1;
        // clear the buffer
        while (dataFeed.DataAvailable)
        {
            dataFeed.Read(buffer, 0, 4096);
        }
        // attempt to read the incoming eye coordinates until we reach the full data segement
        while (incomingData.IndexOf("\r\n") == -1)
        {
            data = dataFeed.ReadByte();                        
            if (data != -1)
            {
                incomingData += (char)data;       
            }            
            else
            {
                // The server closed the connection: the part line is dropped, and Update falls
                // back to the mouse.
                incomingData = string.Empty;
                throw new EndOfStreamException();
            }
        }        
        // Example: a line holding FPOGX="0.25" FPOGY="0.6" FPOGV="1" yields (0.25, 0.6), while
        // FPOGV="0" yields (-1, -1). The invariant culture makes a decimal point parse under any
        // system locale.
        if (incomingData.IndexOf("<REC") != -1)
        {
            // read x and y coordinates
            startIndex = incomingData.IndexOf("FPOGX=\"") + "FPOGX=\"".Length;
            endIndex = incomingData.IndexOf("\"", startIndex);
            double x = double.Parse(incomingData.Substring(startIndex, endIndex - startIndex), CultureInfo.InvariantCulture);

            startIndex = incomingData.IndexOf("FPOGY=\"") + "FPOGY=\"".Length;
            endIndex = incomingData.IndexOf("\"", startIndex);
            double y = double.Parse(incomingData.Substring(startIndex, endIndex - startIndex), CultureInfo.InvariantCulture);

            // only want to assign if valid
            startIndex = incomingData.IndexOf("FPOGV=\"") + "FPOGV=\"".Length;
            endIndex = incomingData.IndexOf("\"", startIndex);
            int valid = int.Parse(incomingData.Substring(startIndex, endIndex - startIndex), CultureInfo.InvariantCulture);
            
            if (valid == 1)
            {
                eyeData.x = (float)x;
                eyeData.y = (float)y;
            }
        }
        incomingData = string.Empty;
        return eyeData;
    }
    Vector2 NormalizeEyePosition(Vector2 eyePosition)
    {
        // Example: with a 1920-pixel desktop and a 1280-pixel window, the margin is 320. A gaze x
        // of 0.5 then maps to (960 − 320) / 1280 = 0.5, and 0.1 maps to −0.1, which is clamped to
        // 0. The margin is computed in integer pixels.
        float widthDifference = (Screen.currentResolution.width - Screen.width) / 2;
        float heightDifference = (Screen.currentResolution.height - Screen.height) / 2;
        
        // The gaze is a fraction of the desktop; it becomes a fraction of the window centred on it.
        eyePosition.x = (eyePosition.x * Screen.currentResolution.width - widthDifference) / Screen.width;
        eyePosition.y = (eyePosition.y * Screen.currentResolution.height - heightDifference) / Screen.height;

        if (eyePosition.x < 0)
        {
            eyePosition.x = 0.0f;
        }
        if (eyePosition.y < 0)
        {
            eyePosition.y = 0.0f;
        }
        // Edge values become 0.99 rather than 1 so that GetPane's scaled index stays inside the
        // tables.
        if (eyePosition.x >= 1.0f)
        {
            eyePosition.x = 0.99f;
        }
        if (eyePosition.y >= 1.0f)
        {
            eyePosition.y = 0.99f;
        }
        return eyePosition;
    }
    /// <summary>
    /// Only gaze already inside the selected pane is replaced, using that pane's snap point at the
    /// same [row, column]; gaze in any other pane passes through unchanged. Example with nine panes
    /// and pane 5 selected: gaze (0.8, 0.4) becomes (0.98, 0.49). Pinning these samples biases the
    /// average toward the current pane, so leaving it takes a few frames.
    /// </summary>
    Vector2 WeightEyePosition(Vector2 eyePosition)
    {        
        Vector3 pane = GetPane(eyePosition.x, eyePosition.y);
        if (pane.z == StageController.SelectedScreenPane)
        {            
            int xPane = (int)pane.x;
            int yPane = (int)pane.y;

            if(StageController.PaneCount == ninePaneCount)
            {
                eyePosition = weightedEyePositionNinePanes[yPane, xPane];
            }
            else if(StageController.PaneCount == fourPaneCount)
            {
                eyePosition = weightedEyePositionFourPanes[yPane, xPane];
            }
            else
            {
                eyePosition = weightedEyePositionTwoPanes[xPane];
            }
        }
        return eyePosition;
    }    
    /// <summary>
    /// The calibration methods write through dataWrite, which exists only after a successful
    /// connection, hence the usingEyeTracker guard.
    /// </summary>
    public void startCalibration()
    {        
		// write to calibrate on
		if (usingEyeTracker)
		{
			dataWrite.Write("<SET ID=\"CALIBRATE_START\" STATE=\"1\" />\r\n");
            dataWrite.Flush();
		}
    }
    public void showCalibration()
    {
        if (usingEyeTracker)
        {
            Screen.fullScreen = false;
            dataWrite.Write("<SET ID=\"CALIBRATE_SHOW\" STATE=\"1\" />\r\n");
            dataWrite.Flush();
            startTime = Time.realtimeSinceStartup;
        }
    }
    public void endCalibration()
    {        
		// end calibration
		if (usingEyeTracker)
		{
            dataWrite.Write("<SET ID=\"CALIBRATE_SHOW\" STATE=\"0\" />\r\n");
			dataWrite.Write("<SET ID=\"CALIBRATE_START\" STATE=\"0\" />\r\n");
    		dataWrite.Flush();
            Screen.fullScreen = true;
		}
    }

    public void startSendingEyeTrackerImage()
    { 
		if (activeUDPClient)
		{
			dataWrite.Write("<SET ID=\"ENABLE_SEND_IMAGE\" STATE=\"1\" />\r\n");
			dataWrite.Flush();
            refreshImage = true;
		}    
    }

    public void stopSendingEyeTrackerImage()
    {      
		if (activeUDPClient)
		{
			dataWrite.Write("<SET ID=\"ENABLE_SEND_IMAGE\" STATE=\"0\" />\r\n");
			dataWrite.Flush();
            refreshImage = false;
		}       
    }
    
    /// <summary>
    /// Blocks until a datagram arrives, then returns its bytes after the first eight, so a
    /// 1008-byte datagram gives 1000 bytes. A datagram under eight bytes makes the array size
    /// negative and throws. Returns null without an active UDP client.
    /// </summary>
    public byte [] getEyeTrackerImage()
    {
		if (activeUDPClient)
		{
			byte [] buffer = udpClient.Receive(ref groupEP);
			byte [] image_data = new byte[buffer.Length-8];
			for (int i = 0; i < (buffer.Length - 8); i++)
			{
				image_data[i] = buffer[i+8];
			}
			return image_data;
		}
        return null;
    }
    // Checks if the game have been paused due to inactive eyetracker
    private void CheckTimeOut()
    {   
        GameObject pauseMenuGameObject = GameObject.Find("Pause Menu");
        PauseMenu pauseMenu = pauseMenuGameObject.GetComponent<PauseMenu>();

        // Pauses after more than five seconds without a valid reading. Resetting lastUpdateTime
        // means another auto-pause needs five more seconds.
        if ((lastUpdateTime < Time.time - 5f) && !pauseMenu.gameIsPaused)
        {
            pauseMenu.EyeTrackerAutoPause();
            lastUpdateTime = Time.time;
        }
    }
    /// <summary>
    /// Does nothing to the pane while no stage controller is set, and a one-pane stage simply
    /// selects pane 0. Only the gaze path normalizes, snaps and averages.
    /// </summary>
    void Update()
    {       
        if (StageController != null)
        {
            // a single pane defaults to pane 0
            if (StageController.PaneCount == onePaneCount)
            {
                StageController.SelectedScreenPane = 0;
            }
            else
            {
                Vector3 screenPane;
                Vector2 eyePosition;
                if (usingEyeTracker)
                {
                    try
                    {
                        eyePosition = GetEyeTrackerData();
                    }
                    catch
                    {
                        // Any read or parse failure closes the connections and turns the tracker
                        // off until it is connected again, and input falls back to the mouse on the
                        // next frame.
                        OnApplicationQuit();
                        usingEyeTracker = false;
                        activeUDPClient = false;
                        Debug.Log("TCP client was forcibly closed");
                        return;
                    }
                    // Eyecoordinates (-1, -1) indicated a faulty reading
                    if(eyePosition.x != -1)
                    {
                        // Snapping needs window-relative coordinates, and averaging after snapping
                        // is what makes the selection stick. The pane comes from the averaged
                        // position, not the raw sample.
                        eyePosition = NormalizeEyePosition(eyePosition);
                        eyePosition = WeightEyePosition(eyePosition);
                        eyePosition = AverageEyePosition(eyePosition);
                        screenPane = GetPane(eyePosition.x, eyePosition.y);
                        StageController.SelectedScreenPane = (int)screenPane.z;
                        lastUpdateTime = Time.time;
                    }
                    else
                    {
                        // Lines that are invalid or not records do not refresh lastUpdateTime, so
                        // they count toward the five-second timeout.
                        CheckTimeOut();
                    }
                }
                // override with mouse
                else
                {
                    // The mouse picks a pane directly, with no snapping or averaging. A position
                    // outside the window keeps the current selection.
                    Vector3 mousePos = Input.mousePosition;
                    eyePosition.x = mousePos.x / Screen.width;
                    // have to invert mouse y coordinates
                    eyePosition.y = 1 - (mousePos.y / Screen.height);
                    // mouse goes offscreen
                    if (eyePosition.x >= 0
                        && eyePosition.y >= 0
                        && eyePosition.x < 1.0f
                        && eyePosition.y < 1.0f)
                    {
                        screenPane = GetPane(eyePosition.x, eyePosition.y);
                        StageController.SelectedScreenPane = (int)screenPane.z;
                    }
                }
            }
        }
        else
        {
            lastUpdateTime = Time.time;
        }
    }
    /// <summary>
    /// Also called from Update's catch before the flags are cleared. Each client is closed only if
    /// its flag is still set.
    /// </summary>
    void OnApplicationQuit()
    {                
        // kills the streams        
        if (activeUDPClient)
        {
            udpClient.Close();
        }        
        if (usingEyeTracker)
        {
            gp3Client.Close();
        }        
    }
}
