/*
 * Fills a caller-sized buffer from a file on a thread-pool task and reports the outcome on
 * whichever thread polls Update. The stream is opened on the calling thread, so a missing file
 * throws from ReadFile itself, not through the callback. Update disposes the stream and invokes
 * the callback at most once, passing whether the task ended without an exception.
 */
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// Reads a file into a buffer off the main thread. Call Update every frame until it returns true.
/// </summary>
public class AsyncFileRead
{
    public delegate void ReadDoneDelegate(bool success);

    private FileStream m_stream;
    private Task m_task;
    private ReadDoneDelegate m_onDone;
    private string m_error;
    private bool m_done;

    public void ReadFile(string path, byte[] buffer, ReadDoneDelegate onDone)
    {
        m_onDone = onDone;
        m_stream = new FileStream(path, FileMode.Open, FileAccess.Read);
        FileStream stream = m_stream;
        m_task = Task.Run(() =>
        {
            int offset = 0;
            // The buffer length sets how much is read: a shorter file fails with
            // EndOfStreamException, while a longer file is read only up to the buffer's length and
            // still counts as success.
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException("File " + path + " ended after " + offset + " of " + buffer.Length + " bytes");
                }
                offset += read;
            }
        });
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
