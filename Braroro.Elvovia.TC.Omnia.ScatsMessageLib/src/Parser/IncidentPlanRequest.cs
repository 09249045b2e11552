/*
 * Builds the body of an incident plan request from loosely typed parameters and checks it before
 * sending. SetParameters fills the properties from tag/value pairs. The Flags property packs the
 * message flags together with the action code. GetMessageBody writes Session and Flags, then only
 * the fields that the chosen ActionType needs. ValidationError returns the first property that
 * fails a check, or null when all pass; every check runs whatever the action type, so a leftover
 * value in a field the action does not send can still fail.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
  public class IncidentPlanRequest : ScatsRequest
  {
    /// <summary>
    /// Inclusive upper bound that ValidationError applies to both OnActionNumber and
    /// OffActionNumber; the ushort type alone would allow values up to 65535.
    /// </summary>
    private const int MaxActionNumber = 64999;
    private const int MaxIncidentNameLength = 31;
    /// <summary>
    /// Inclusive upper bound in minutes for DurationInMinutes; it is below the 65535 a ushort can
    /// hold, so SetParameters can accept a value that ValidationError later rejects.
    /// </summary>
    private const int MaxDuration = 10080;
    private const int MaxCommentLength = 79;

    public override MessageType MessageType => MessageType.IncidentPlan;
    public override string MinScatsVersionSuppported => "6.5.4.5";
    public byte Session { get; set; }
    public bool IsNotFirstMessage { get; set; }
    public bool IsLastMessage { get; set; }
    public IncidentPlanActionType ActionType { get; set; }
    public byte UserId { get; set; }
    public ushort OnActionNumber { get; set; }
    public ushort OffActionNumber { get; set; }
    public UInt32 IncidentPlanId { get; set; }
    public string IncidentPlanName { get; set; }
    public UInt16 DurationInMinutes { get; set; }
    public String Comment { get; set; }

    /// <summary>
    /// Applies the pairs in array order, so when a type appears twice the last value that parses
    /// wins. REQUEST_TYPE and ACTIVE both write ActionType, so whichever comes later decides it.
    /// Null values and values that fail to parse leave the property as it was; only an invalid
    /// REQUEST_TYPE is logged.
    /// </summary>
    public void SetParameters(Tuple<IncidentPlanType, object>[] values)
    {
      foreach (var pair in values)
      {
        if (pair.Item2 == null)
        {
          continue;
        }

        string stringValue = pair.Item2.ToString();
        switch (pair.Item1)
        {
          case IncidentPlanType.REQUEST_TYPE:
            // Enum.TryParse also accepts numeric text for values outside the enum, so IsDefined is
            // checked as well; the text is upper-cased first so that lower-case input matches the
            // member names.
            if (pair.Item2 == null || !Enum.TryParse(stringValue.ToUpper(), out IncidentPlanActionType res) || !Enum.IsDefined(typeof(IncidentPlanActionType), res))
            {
              Logger.Warn($"Incident Plan Request: parameter {pair.Item1} \"{pair.Item2}\" not valid");
              continue;
            }

            ActionType = res;
            break;
          case IncidentPlanType.ON_ACTION:
            {
              // Only the first space-separated token is read, so "12 abc" gives 12; empty text, or
              // a first token outside 0..65535, leaves OnActionNumber unchanged.
              var tokens = stringValue.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
              if (tokens.Length == 0 || !ushort.TryParse(tokens[0], out ushort actionNumber))
              {
                continue;
              }

              OnActionNumber = actionNumber;
            }

            break;
          case IncidentPlanType.OFF_ACTION:
            {
              var tokens = stringValue.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
              if (tokens.Length == 0 || !ushort.TryParse(tokens[0], out ushort actionNumber))
              {
                continue;
              }

              OffActionNumber = actionNumber;
            }

            break;
          case IncidentPlanType.INCIDENT_PLAN_ID:
            {
              // Same first-token rule as the action numbers, but parsed as a 32-bit unsigned id.
              var tokens = stringValue.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
              if (tokens.Length == 0 || !uint.TryParse(tokens[0], out uint value))
              {
                continue;
              }

              IncidentPlanId = value;
            }

            break;
          case IncidentPlanType.INCIDENT_PLAN_NAME:
            IncidentPlanName = stringValue;
            break;
          case IncidentPlanType.DURATION:
            // Unlike the action numbers, the whole text must be a number: "30 min" fails and the
            // old duration stays.
            if (!ushort.TryParse(stringValue, out ushort valueDuration))
            {
              continue;
            }

            DurationInMinutes = valueDuration;
            break;
          case IncidentPlanType.COMMENT:
            Comment = stringValue;
            break;
          case IncidentPlanType.ACTIVE:
            {
              // A bool is used as it is and the strings "ON" and "OFF" match case-sensitively; any
              // other value, such as "on" or an integer, stays false and so selects
              // REMOVE_INCIDENT_PLAN.
              bool st_Active = false;
              if (pair.Item2 is bool)
              {
                st_Active = (bool)pair.Item2;
              }
              else if (pair.Item2 is string && pair.Item2.ToString() == "OFF")
              {
                st_Active = false;
              }
              else if (pair.Item2 is string && pair.Item2.ToString() == "ON")
              {
                st_Active = true;
              }

              ActionType = st_Active ? IncidentPlanActionType.APPLY_INCIDENT_PLAN : IncidentPlanActionType.REMOVE_INCIDENT_PLAN;
              break;
            }
        }
      }
    }

    /// <summary>
    /// Update and delete share one action code in Flags, so the receiver can only tell them apart
    /// by the sub-code byte that GetMessageBody adds.
    /// </summary>
    private bool UpdateAction => ActionType == IncidentPlanActionType.UPDATE_DATA || ActionType == IncidentPlanActionType.DELETE_PLAN;
    /// <summary>
    /// Bit 0 is IsNotFirstMessage and bit 1 is IsLastMessage. The action code (64 for update or
    /// delete, otherwise the enum value) is masked to 7 bits and ORed in without a shift. Example:
    /// IsLastMessage set with UPDATE_DATA gives 2 | 64 = 66.
    /// </summary>
    private byte Flags => (byte)(((IsNotFirstMessage ? 1 : 0) & 0x01) | ((IsLastMessage ? 1 : 0) << 1) | (((UpdateAction ? 64 : (byte)ActionType)) & 127) );

    /// <summary>
    /// Layouts after Session and Flags: APPLY_INCIDENT_PLAN adds OnActionNumber, IncidentPlanId,
    /// OffActionNumber and DurationInMinutes; CLEAR_ERROR_FLAGS a zero word and the id;
    /// REQUEST_ACTION_DATA OnActionNumber and OffActionNumber; REMOVE_INCIDENT_PLAN OffActionNumber
    /// and the id; DELETE_PLAN byte 4 and the id; UPDATE_DATA byte 5, the id, the zero-terminated
    /// name, OnActionNumber, OffActionNumber and the zero-terminated comment. The order of the if
    /// blocks produces these layouts, so a new field must go in at the right step.
    /// </summary>
    protected override byte[] GetMessageBody()
    {
      var messageBody = new List<byte>
      {
        Session,
        Flags
      };
      // Relies on the enum order: UserId is sent only for action types declared after
      // REQUEST_ACTION_DATA.
      if (ActionType > IncidentPlanActionType.REQUEST_ACTION_DATA)
      {
        messageBody.Add(ActionType == IncidentPlanActionType.REQUEST_ACTION_DATA ? (byte)0 : UserId);
      }

      if (ActionType == IncidentPlanActionType.APPLY_INCIDENT_PLAN || ActionType == IncidentPlanActionType.CLEAR_ERROR_FLAGS || ActionType == IncidentPlanActionType.REQUEST_ACTION_DATA)
      {
        // CLEAR_ERROR_FLAGS keeps the position of the on-action word but always sends 0 in it.
        messageBody.AddRange(ScatsUtils.UshortToWordBytes(ActionType == IncidentPlanActionType.CLEAR_ERROR_FLAGS ? (ushort)0 : OnActionNumber));
      }

      if (ActionType == IncidentPlanActionType.REMOVE_INCIDENT_PLAN)
      {
        messageBody.AddRange(ScatsUtils.UshortToWordBytes(OffActionNumber));
      }

      // This byte, 4 or 5, is what separates delete from update, since both put 64 in Flags.
      if (ActionType == IncidentPlanActionType.DELETE_PLAN)
      {
        messageBody.Add(4);
      }
      else if (ActionType == IncidentPlanActionType.UPDATE_DATA)
      {
        messageBody.Add(5);
      }

      // UpdateAction covers both DELETE_PLAN and UPDATE_DATA, so both send the plan id after their
      // sub-code byte.
      if (ActionType == IncidentPlanActionType.REMOVE_INCIDENT_PLAN || ActionType == IncidentPlanActionType.APPLY_INCIDENT_PLAN || ActionType == IncidentPlanActionType.CLEAR_ERROR_FLAGS || UpdateAction)
      {
        messageBody.AddRange(ScatsUtils.UintToDoubleWordBytes(IncidentPlanId));
      }

      if (ActionType == IncidentPlanActionType.UPDATE_DATA)
      {
        messageBody.AddRange(ScatsUtils.StringToBytesWithZeroEnding(IncidentPlanName));
        messageBody.AddRange(ScatsUtils.UshortToWordBytes(OnActionNumber));
      }

      if (ActionType == IncidentPlanActionType.APPLY_INCIDENT_PLAN || ActionType == IncidentPlanActionType.REQUEST_ACTION_DATA || ActionType == IncidentPlanActionType.UPDATE_DATA)
      {
        messageBody.AddRange(ScatsUtils.UshortToWordBytes(OffActionNumber));
      }

      if (ActionType == IncidentPlanActionType.APPLY_INCIDENT_PLAN)
      {
        messageBody.AddRange(ScatsUtils.UshortToWordBytes(DurationInMinutes));
      }

      if (ActionType == IncidentPlanActionType.UPDATE_DATA)
      {
        messageBody.AddRange(ScatsUtils.StringToBytesWithZeroEnding(Comment));
      }

      return messageBody.ToArray();
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure is returned; null means the request is
    /// valid. The name must be non-empty only for UPDATE_DATA, while the range and length limits
    /// apply to every action.
    /// </summary>
    protected override string ValidationError()
    {
      string error = ScatsValidation.UserIdValidation(UserId);
      if (error != null)
      {
        return error;
      }

      error = ScatsValidation.RangeValuesValidation(OnActionNumber, 0, MaxActionNumber, nameof(OnActionNumber));
      if (error != null)
      {
        return error;
      }

      error = ScatsValidation.RangeValuesValidation(OffActionNumber, 0, MaxActionNumber, nameof(OffActionNumber));
      if (error != null)
      {
        return error;
      }

      error = ActionType == IncidentPlanActionType.UPDATE_DATA ? ScatsValidation.NotNullOrEmptyValidation(IncidentPlanName, nameof(IncidentPlanName)) : null;
      if (error != null)
      {
        return error;
      }

      error = ScatsValidation.MaxLengthValidation(IncidentPlanName, MaxIncidentNameLength, nameof(IncidentPlanName));
      if (error != null)
      {
        return error;
      }

      error = ScatsValidation.RangeValuesValidation(DurationInMinutes, 0, MaxDuration, nameof(DurationInMinutes));
      if (error != null)
      {
        return error;
      }

      error = ScatsValidation.MaxLengthValidation(Comment, MaxCommentLength, nameof(Comment));

      return error;
    }
  }
}
