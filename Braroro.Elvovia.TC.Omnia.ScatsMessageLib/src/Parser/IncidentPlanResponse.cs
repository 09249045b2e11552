/*
 * Decodes an incident plan response from raw bytes into either action data entries or plan
 * records, depending on the response type carried in the flags byte. Parse reads Session and the
 * flags at fixed offsets. It then either passes the text payload to GetActionData or walks binary
 * plan records, using GetStatus to read each record's status flags and skip the blocks those flags
 * announce. A parse sets only one of ActionData and IncidentPlanList; the other keeps its previous
 * value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
  public class IncidentPlanResponse : ScatsResponse
  {
    public override MessageType MessageType => MessageType.IncidentPlan;
    public override string MinScatsVersionSuppported => "6.5.4.5";
    public int Session { get; set; }
    public bool IsNotFirstMessage { get; set; }
    public bool IsLastMessage { get; set; }
    public IncidentPlanResponseType ResponseType { get; set; }
    public List<IncidentPlanSourceActions> ActionData { get; set; }
    
    public List<IncidentPlan> IncidentPlanList { get; set; }

    protected override void Parse(byte[] response)
    {
      // Reading starts at byte 3; each helper returns the next position through its out argument,
      // and index is passed from call to call in order.
      int index = 3;
      Session = ScatsUtils.ByteToUshort(response, index, out index);

      ushort flags1 = ScatsUtils.ByteToUshort(response, index, out index);
      IsNotFirstMessage = ScatsUtils.BitToBool(flags1, 0);
      IsLastMessage = ScatsUtils.BitToBool(flags1, 1);
      // The response type is a bit field of the same flags byte, extracted by BitsToUshort with
      // arguments 3 and 2.
      ResponseType = (IncidentPlanResponseType)ScatsUtils.BitsToUshort(flags1, 3, 2);

      // The length stated in the message is capped at the array length, so the loops below stop at
      // the end of the buffer even when the stated length is larger.
      var messageDataLength = Math.Min(ScatsUtils.GetMessageDataLength(response), response.Length);
      if (ResponseType == IncidentPlanResponseType.ActionListData)
      {
        // The remaining data bytes are read as ASCII text; when no bytes are left, the empty
        // string yields an empty list.
        ActionData = GetActionData(index < messageDataLength ? Encoding.ASCII.GetString(response, index, messageDataLength - index) : string.Empty);
        return;
      }

      IncidentPlanList = new List<IncidentPlan>();

      if (ResponseType == IncidentPlanResponseType.PlanData)
      {
        // Plan data has one byte before the first record, and it is skipped without being read.
        index++;
      }

      //parse incident plan fields
      while(index < messageDataLength)
      {
        // Each pass reads one whole record, and the helpers move index past it, which is what lets
        // the loop end. A plan data record holds name, id, on action, off action, status and
        // comment; a status update record holds id, status and duration.
        var incidentPlan = new IncidentPlan();
        if(ResponseType == IncidentPlanResponseType.PlanData)
        {
          incidentPlan.IncidentPlanName = ScatsUtils.BytesToStringWithZeroEnding(response, index, out index  );
          incidentPlan.IncidentPlanId = ScatsUtils.DoubleWordBytesToUint(response, index, out index);
          incidentPlan.OnAction = ScatsUtils.WordBytesToUshort(response, index, out index);
          incidentPlan.OffAction = ScatsUtils.WordBytesToUshort(response, index, out index);
          incidentPlan.Status = GetStatus(response, index, out index);
          incidentPlan.Comment = ScatsUtils.BytesToStringWithZeroEnding(response, index, out index);
        }
        else if(ResponseType == IncidentPlanResponseType.StatusUpdate)
        {
          incidentPlan.IncidentPlanId = ScatsUtils.DoubleWordBytesToUint(response, index, out index);
          incidentPlan.Status = GetStatus(response, index, out index);
          incidentPlan.Duration = ScatsUtils.WordBytesToUshort(response, index, out index);
        }
        else
        {
          // Any other response type has no record format here, so the list stays empty.
          break;
        }

        IncidentPlanList.Add(incidentPlan);
      }
    }


    /// <summary>
    /// Reads one flags byte at iRes. Bits 0 to 6 give, in order, the plan status flag, region
    /// timeout, region error, region wait, central manager timeout, central manager error and
    /// central manager wait; bit 7 is not read.
    /// </summary>
    private static IncidentPlanStatus GetStatus(byte[] response, int iRes, out int iResToIncrease)
    {
      var incidentPlanStatus = new IncidentPlanStatus();
      
      var flags2 = ScatsUtils.ByteToUshort(response, iRes, out iResToIncrease);
      int i = 0;
      incidentPlanStatus.IncidentPlanStatusFlag = ScatsUtils.BitToBool(flags2, i++);
      incidentPlanStatus.RegionTimeoutFlag = ScatsUtils.BitToBool(flags2, i++);
      incidentPlanStatus.RegionErrorFlag = ScatsUtils.BitToBool(flags2, i++);
      incidentPlanStatus.RegionWaitFlag = ScatsUtils.BitToBool(flags2, i++);
      incidentPlanStatus.CentralManagerTimeoutFlag = ScatsUtils.BitToBool(flags2, i++);
      incidentPlanStatus.CentralManagerErrorFlag = ScatsUtils.BitToBool(flags2, i++);
      incidentPlanStatus.CentralManagerWaitFlag = ScatsUtils.BitToBool(flags2, i);

      // Each of the two region flags announces an 8-byte block that is skipped unread. For
      // example, flags 0x06 sets both, so the index moves 1 + 8 + 8 = 17 bytes. The central
      // manager flags add nothing.
      if (incidentPlanStatus.RegionTimeoutFlag)
      {
        iResToIncrease += 8;
      }

      if (incidentPlanStatus.RegionErrorFlag)
      {
        iResToIncrease += 8;
      }

      return incidentPlanStatus;
    }

    /// <summary>
    /// Parses text made of a source header ending in ':', followed by action lists, each written as
    /// "number:", a time constraint and NUL-separated actions, with a double NUL ending a list. A
    /// header that is not a number stops the inner loop and is read as the next source on the
    /// following outer pass. Example: "Region North: 1:30\0A1;c1\0A2\0\0" gives one Region source
    /// named "North" holding list 1, with time constraint 30 and actions A1 (comment c1) and A2.
    /// </summary>
    private static List<IncidentPlanSourceActions> GetActionData(string str)
    {
      var list = new List<IncidentPlanSourceActions>();

      //Remove last \n if any
      var lines = str.EndsWith("\n") ? str.Substring(0, str.Length - 1) : str;

      while (lines.Length > 0)
      {

        //Evaluate Central/Region
        var sourceAction = new IncidentPlanSourceActions();
        // Text with no ':' left cannot start a source, so parsing ends and the rest is dropped.
        int idx = lines.IndexOf(":");
        if (idx < 0)
        {
          break;
        }

        var sourceInfo = lines.Substring(0, idx);
        // The match is case-insensitive and can fall anywhere in the header; any header without
        // "region" counts as the central manager.
        sourceAction.SourceType = (sourceInfo.ToLower().Contains("region")) ? SourceType.Region : SourceType.CentralManager;
        if (sourceAction.SourceType == SourceType.Region)
        {
          // The name is the header after its first 7 characters, so "Region North" gives "North";
          // a shorter header gives an empty name.
          sourceAction.RegionName = sourceInfo.Length > 7 ? sourceInfo.Substring(7) : string.Empty;
        }
        // Skips the ':' and the one character after it.
        lines = idx + 2 <= lines.Length ? lines.Substring(idx + 2) : "";

        //Evaluate AL lines
        while (lines.Length > 0)
        {
          idx = lines.IndexOf(":");
          // A prefix that is not an integer, or no ':' at all, ends this source's lists and leaves
          // the text for the outer loop.
          if (idx >= 0 && int.TryParse(lines.Substring(0, idx), out int al))
          {
            var actionList = new IncidentPlanActionList { ActionListNumber = al };
            lines = lines.Substring(idx + 1);

            //Time Constraint
            idx = lines.IndexOf('\0');
            // With an empty or non-numeric constraint, TimeConstraint keeps its default; the text
            // through the NUL is still dropped when a NUL is found.
            if (idx > 0 && int.TryParse(lines.Substring(0, idx), out int timeConstraint))
            {
              actionList.TimeConstraint = timeConstraint;
            }
            lines = lines.Substring(idx + 1);

            //Actions/Comments
            while (lines.Length > 0)
            {
              var action = new IncidentPlanAction();
              idx = lines.IndexOf('\0');
              // A NUL at once ends a list with no actions; with no NUL left, the rest of the text
              // is taken as the last action.
              if (idx == 0)
              {
                lines = lines.Substring(1);
                break;
              }
              idx = idx > 0 ? idx : lines.Length;
              var act = lines.Substring(0, idx);
              // Only a ';' after the first character splits the action from its comment, so ";x"
              // is kept whole as the action and has no comment.
              var iPuntoComa = act.IndexOf(";");
              action.Action = iPuntoComa > 0 ? act.Substring(0, iPuntoComa) : act;
              if (iPuntoComa > 0)
              {
                action.Comment = act.Substring(iPuntoComa + 1);
              }

              actionList.Actions.Add(action);
              // Moves past the action and its NUL; at the end of the text, lines becomes empty.
              lines = idx + 1 < lines.Length ? lines.Substring(idx + 1) : "";

              //next AL
              if (lines.Length > 0 && lines.Substring(0, 1) == "\0")
              {
                lines = lines.Length > 1 ? lines.Substring(1) : "";
                break;
              }
            }

            sourceAction.ActionList.Add(actionList);

          }
          else
          {
            break;
          }
        }

        list.Add(sourceAction);
      }

      return list;
    }
  }
}
