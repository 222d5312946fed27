/*
 * Support types for chunking. ChunkingBehavior is placed on service operations, and while WCF
 * builds bindings it records the request or reply actions to chunk in one shared
 * ChunkingBindingParameter. ChunkState fills a fixed buffer from incoming bytes. StartChunkState
 * holds the operation and parameter names and namespaces.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using System.Security.Principal;

namespace Melbevia.Connect.Wcf.Channels.ChunkingChannel
{
  internal class StartChunkState
  {
     internal string OperationName;
     internal string OperationNs;
     internal string ParamName;
     internal string ParamNs;
  }
  internal class ChunkState
  {
    internal byte[] Buffer;
    internal int Count;
    internal ChunkState()
    {
      // 0x2000 is 8192 bytes; the buffer never grows, so once it is full it takes no more bytes.
      Buffer = new byte[0x2000];
      Count = 0;
    }
    /// <summary>
    /// Copies as many bytes as still fit and returns how many did not fit; e.g. Count 8000 with
    /// count 500 copies 192 bytes, makes Count 8192 and returns 308.
    /// </summary>
    internal int AppendBytes(byte[] buffer, int index, int count)
    {
      int availableBytes = Math.Min(count, Buffer.Length - Count);
      Array.Copy(buffer, index, Buffer, Count, availableBytes);
      Count += availableBytes;
      return count - availableBytes;
    }
  }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class ChunkingBehavior : Attribute, IOperationBehavior
  {
    private ChunkingAppliesTo appliesTo;

    public ChunkingBehavior(ChunkingAppliesTo appliesTo)
    {
      this.appliesTo = appliesTo;
    }
    public ChunkingAppliesTo AppliesTo
    {
      get { return appliesTo; }
    }
    public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
    {
      // Reuses a parameter that another operation already added, so every chunked operation on the
      // endpoint shares one action list.
      ChunkingBindingParameter chunkingParameter = parameters.Find<ChunkingBindingParameter>();
     
      if (chunkingParameter == null)
      {
        chunkingParameter = new ChunkingBindingParameter();
        parameters.Add(chunkingParameter);
      }
      if ((appliesTo & ChunkingAppliesTo.InMessage) == ChunkingAppliesTo.InMessage)
      {
        chunkingParameter.AddAction(description.Messages[0].Action);
      }
      // Messages[0] is the request and Messages[1] the reply; one-way operations have no reply, so
      // the OutMessage flag is ignored for them.
      if ((!description.IsOneWay) && ((appliesTo & ChunkingAppliesTo.OutMessage) == ChunkingAppliesTo.OutMessage))
      {
        chunkingParameter.AddAction(description.Messages[1].Action);
      }
    }
    public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy) { }
    public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch) { }
    public void Validate(OperationDescription description) { }
  }
  internal class ChunkingBindingParameter
  {
    private System.Collections.Generic.ICollection<string> operationParams;

    internal ChunkingBindingParameter()
    {
      operationParams = new System.Collections.Generic.List<string>();
    }
    internal void AddAction(string action)
    {
      if (!operationParams.Contains(action))
      {
        operationParams.Add(action);
      }
    }
    internal System.Collections.Generic.ICollection<string> OperationParams
    {
      get { return operationParams; }
    }
  }
}
