using System;
using UnityEngine;
using Jallatro.Helpers;

/*
 * Tracks the location of taps on the screen and will batch send them to our AnalyticsHelper
 */
public class TapTrackerBehaviour : MonoBehaviour {

    class TapGrid
    {
        public int x;
        public int y;

        public int count;
        public float drawAlpha;
    }

    public int columns = 1;         // number of columns in the grid
    public int rows = 1;            // number of rows in grid
    public float updateInterval = 1; // rate to send data back to server

    private TapGrid[,] m_grid;
    private float m_intervalTimer = 0;
    private float m_lastUpdate;


    void OnEnable()
    {
        EasyTouch.On_SimpleTap += RecordTap;
        EasyTouch.On_DoubleTap += RecordTap;

        m_grid = new TapGrid[columns, rows];
        for(int x = 0; x < columns; ++x)
        {
            for(int y = 0; y < rows; ++y)
            {
                TapGrid grid = new TapGrid();
                grid.x = x;
                grid.y = y;
                grid.count = 0;

                m_grid[x, y] = grid;
            }
        }

        m_intervalTimer = 0;
        m_lastUpdate = Time.realtimeSinceStartup;
    }
    
    void OnDisable()
    {
        m_grid = null;

        EasyTouch.On_DoubleTap -= RecordTap;
        EasyTouch.On_SimpleTap -= RecordTap;
    }

    void Update()
    {
        if (m_grid == null) return; // if we have disabled then we lost our grid

        float delta = (Time.realtimeSinceStartup - m_lastUpdate);
        m_lastUpdate = Time.realtimeSinceStartup;

        m_intervalTimer += delta;

        // if we've exceeded our interval then summit the data
        if (m_intervalTimer > updateInterval)
        {
            for(int y = 0; y < rows; ++y)
            {
                for(int x = 0; x < columns; ++x)
                {
                    TapGrid entry = m_grid[x, y];

                    if(entry.count > 0)
                    {
                        AnalyticsHelper.TrackScreenMapEvent(entry.x, entry.y, entry.count);

                        entry.count = 0;
                        entry.drawAlpha = 0;
                    }
                }
            }

            m_intervalTimer = 0; // start tracing another time interval
        }
    }

    // callback when user taps the device
    private void RecordTap(Gesture gesture)
    {
        int x = (int)((gesture.startPosition.x / Screen.width) * columns);
        int y = (int)((gesture.startPosition.y / Screen.height) * rows);

        x = Math.Min(Math.Max(0, x), (columns-1));
        y = Math.Min(Math.Max(0, y), (rows-1));

        TapGrid entry = m_grid[x, y];

        ++entry.count;
        entry.drawAlpha += 0.05f;
    }
}
