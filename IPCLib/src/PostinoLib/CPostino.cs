/*
 * Holds a fixed pool of named mailboxes, each a first-in first-out list of byte arrays, through
 * which parts of a process pass messages by mailbox index. Get_MAIL finds or claims a box by name,
 * Chi_MAIL only looks one up, Invio_MAIL appends a copy of a message and Ritiro_MAIL removes the
 * oldest one. A box is free while it has the placeholder name, and nActualMailBoxes, one past the
 * highest claimed index, bounds every lookup. One mutex guards claiming, appending and removing.
 * Failures are reported as negative codes that ErrorString_MAIL turns into text.
 */
using System;
using System.Threading;

namespace PostinoLib
{
  public class CMailBox
  {
    public string m_strName;

    /// <summary>
    /// Oldest message first.
    /// </summary>
    public System.Collections.Generic.List<byte[]> MAIL; 
    private int DIM_MSG_MAIL = 1000;

    public CMailBox( int nMails )
    {
      DIM_MSG_MAIL = nMails;
      MAIL = new System.Collections.Generic.List<byte[]>();
    }
  }

  public class CPostino
  {
    /// <summary>
    /// One past the highest index ever claimed; indices at or above it are rejected.
    /// </summary>
    private int nActualMailBoxes;

    public CMailBox[] MAIL_BOX;

    public int DIM_BOX_MAIL = 300; // copied from PostinoLib 2.3 32Bit version
    /// <summary>
    /// Per-box message limit checked by Invio_MAIL.
    /// </summary>
    public int DIM_MSG_MAIL = 1000; //copied from PostinoLib 2.3 32Bit version

    private System.Threading.Mutex _mtxMail = new System.Threading.Mutex();

    public CPostino()
    {
      Init();
    }
    public CPostino( int nMaxMailBox )
    {
        DIM_BOX_MAIL = nMaxMailBox;
        Init();
    }

    public void Init()
    {
      // Calling Init again replaces every box and its messages.
      MAIL_BOX = new CMailBox[ DIM_BOX_MAIL ];
      for ( int k = 0; k < DIM_BOX_MAIL; k++ )
        MAIL_BOX[k] = new CMailBox( DIM_MSG_MAIL );
    
      Reset_MAIL();
    }

    public void Reset_MAIL()
    {
      for(int k=0; k< DIM_BOX_MAIL; k++)
      {
        // The placeholder name marks a free slot.
        MAIL_BOX[k].m_strName = "@@@@@@@@@@@";
        MAIL_BOX[k].MAIL.Clear();
        // Ends at zero, so no box is visible until Get_MAIL claims one.
        nActualMailBoxes = 0; // copied from PostinoLib 2.3 32Bit version
      }
    }

    public string ErrorString_MAIL(int iErr)
    {
      switch (iErr)
      {
        case -1:
          return "Mailbox full";
        case -2:
          return "Message too long";
        case -3:
          return "Mailbox not found";
        case -4:
          return "Mailbox empty";
        case -5:
          return "Buffer too short";
        case -6:
          return "No message";
        case -7:
          return "Too many mailboxes";
        case -8:
          return "Mailbox not found";
        default:
          // Any non-negative value, such as a message length, counts as success.
          if(iErr>=0)return "ok";
          return "Unknown error " + iErr;
      }
    }

    // ********** INFO_MAIL **************
    public int Info_MAIL( int addr )
    {
      if (0 > addr || nActualMailBoxes <= addr)
        return -3;

      return MAIL_BOX[addr].MAIL.Count;
    }

    public int Chi_MAIL(string name)
    {
      int addr = -8;
      for(int k=0;k<nActualMailBoxes;k++)
      {
        if(MAIL_BOX[k].m_strName == name)
        {
          addr = k;
          break;
        }
      }
      return addr;
    }

    public string TraceMailboxAllocationStatus()
    {
      string tr = "Mailbox allocation: ";
      for(int mb=0;mb<nActualMailBoxes;mb++)
      {
        tr+=MAIL_BOX[mb].m_strName + " " + MAIL_BOX[mb].MAIL.Count + ", ";
      }
      return tr;
    }

    // ********** LEGGO_MAIL **************
    public int Leggo_MAIL( int addr, int indx, out byte[] pointer)  
    {
      int len = 0;
      pointer = null;
      // Reads a message by position without removing it.
      if(Info_MAIL(addr)<0)
        len = -3;
      else if (indx < 0 || indx >= MAIL_BOX[addr].MAIL.Count)
        len = -6;
      else
      {
        pointer = MAIL_BOX[addr].MAIL[indx];
        len = pointer.Length;
      }
      return len;
    }
    
    // ********** GET_MAIL **************
    public int Get_MAIL(string name)
    {
      int i, addr = -7;
      int free = -7;

      _mtxMail.WaitOne();
      // While scanning the claimed range, remembers a free slot in case the name is not found.
      for(i=0;i<nActualMailBoxes;i++)
      {
        if(MAIL_BOX[i].m_strName == name)
        {
          addr = i;
          break;
        }
        else if(MAIL_BOX[i].m_strName == "@@@@@@@@@@@")
        {
          free = i;
        }
      }
      
      if (addr < 0)
      {
        // With no free slot in the claimed range, the search continues to the end of the pool; -7
        // stays when none is left.
        for(; free < 0 && i < DIM_BOX_MAIL ; i++ )
        {
          if(MAIL_BOX[i].m_strName == "@@@@@@@@@@@")
            free = i;
        }

        if (free >= 0)
        {
          MAIL_BOX[free].m_strName = name;
          addr = free;
          // Raises the bound when the claimed slot lies beyond it.
          if (nActualMailBoxes <= free)
            nActualMailBoxes = free+1;
        }
      }
      _mtxMail.ReleaseMutex();
      
      return addr;
    }

    // ********** INVIO_MAIL **************
    public int Invio_MAIL(int addr, int len, byte[] buffer)
    {
      int ec = 0;

      if (len <= 0)
        ec = -2;
      else if (len > buffer.Length)
        ec = -5;
      else if (0 > addr || nActualMailBoxes <= addr)
        ec = -3;
      else
      {
        // The copy lets the caller reuse its buffer at once.
        var data = new byte[len];
        for (int i = 0; i < len; i++ )
          data[i] = buffer[i];

        _mtxMail.WaitOne();
        // A box holding DIM_MSG_MAIL messages refuses more with -1.
        if (MAIL_BOX[addr].MAIL.Count >= DIM_MSG_MAIL)
          ec = -1;
        else
          MAIL_BOX[addr].MAIL.Add(data);
        _mtxMail.ReleaseMutex();
      }

      return ec;
    }

    // ********** RITIRO_MAIL **************
    public int Ritiro_MAIL( int addr, out byte[] buffer )
    {
      int ec = 0;
      buffer = null;

      if (Info_MAIL(addr) < 0)
        ec = -3;
      else
      {
        _mtxMail.WaitOne();
        try
        {
          // Returning inside try still releases the mutex in finally.
          if (MAIL_BOX[addr].MAIL.Count <= 0)
            return -4;
          buffer = MAIL_BOX[addr].MAIL[0];
          MAIL_BOX[addr].MAIL.RemoveAt(0); 
        }
        finally
        {
          _mtxMail.ReleaseMutex();
        }

        // copied from PostinoLib 2.3 32Bit version
        ec = buffer.Length;
      }

      return ec;
    }

    // ********** RITIRO_MAIL (old version) **************
    public int Ritiro_MAIL( int addr, int len, byte[] buffer)
    {
      int ec = 0;

      if (Info_MAIL(addr) < 0)
        ec = -3;
      else
      {
        byte[] data;
        _mtxMail.WaitOne();
        try
        {
          if (MAIL_BOX[addr].MAIL.Count <= 0)
            return -4;
          data = MAIL_BOX[addr].MAIL[0];
          MAIL_BOX[addr].MAIL.RemoveAt(0); 
        }
        finally
        {
          _mtxMail.ReleaseMutex();
        }

        // The message is cut to the caller's length; the bytes beyond are lost, since the message
        // is already removed.
        if(data.Length > len)
          ec = len;
        else
          ec = data.Length;

        for(int i=0;i<ec;i++)
          buffer[i] = data[i];
      }

      return ec;
    }
  }
}
