/*
 * Writes a byte array with FileStream.WriteAsync. Polling Update disposes the stream and reports
 * success to the callback once the write task has finished. FileMode.Create replaces any existing
 * file, and errors while opening it throw from WriteFile directly.
 */
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// Writes bytes to a file off the main thread. Call Update every frame until it returns true.
/// </summary>
public class AsyncFileWrite
{
    public delegate void WriteDoneDelegate(bool success);

    private FileStream m_stream;
    private Task m_task;
    private WriteDoneDelegate m_onDone;
    private string m_error;
    private bool m_done;

    public void WriteFile(string path, byte[] data, WriteDoneDelegate onDone)
    {
        m_onDone = onDone;
        m_stream = new FileStream(path, FileMode.Create, FileAccess.Write);
        m_task = m_stream.WriteAsync(data, 0, data.Length);
    }

    public bool Update()
    {
        if (m_done)
        {
            return true;
        }
        if (!m_task.IsCompleted)
        {
            return false;
        }

        m_done = true;
        // The stream is disposed only here, so the file stays open until Update has seen the task
        // finish.
        m_stream.Dispose();
        if (m_task.IsFaulted)
        {
            m_error = m_task.Exception.GetBaseException().Message;
        }
        if (m_onDone != null)
        {
            m_onDone(m_error == null);
        }
        return true;
    }

    public string GetError()
    {
        return m_error;
    }
}
