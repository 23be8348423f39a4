/*
 * Defines the network messages and their binary layout on UNET's NetworkWriter and NetworkReader.
 * MessageTyped carries a type, an id and the sender's timestamp. Each subclass overrides Serialize
 * and Deserialize without calling the base versions, so only its own fields are written. Each
 * Deserialize must read the same fields, in the same order and types, as its Serialize writes, and
 * both sides must change together when a field is added.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Messages are generally sent/received in a binary format.
/// We take preventive measures to check if the message            
/// is either of right type, or the data is correctly formed.
///             
/// MessageTypes define the data and the way it can be serialized
/// into/deserialized from raw binary format. Check examples below.
/// </summary>
public abstract class MessageTyped : MessageBase {
    public short messageType;
    public ushort messageId;
    public float TimestampSent; // seconds as measured by sender, hopefully accurate
    
    public override void Serialize(NetworkWriter writer)
    {
        // Type and id use the packed variable-length encoding, so small values take fewer bytes;
        // the timestamp is a plain 4-byte float.
        writer.WritePackedUInt32((uint)messageType);
        writer.WritePackedUInt32((uint)messageId);
	    writer.Write(TimestampSent);
    }

    public override void Deserialize(NetworkReader reader)
    {
        // Reads must follow the write order exactly, and the casts undo the widening to uint done
        // in Serialize.
        messageType = (short)reader.ReadPackedUInt32();
        messageId = (ushort)reader.ReadPackedUInt32();

        TimestampSent = reader.ReadSingle();
    }
}

public class SignalMessage : MessageTyped {
    public SignalMessage() : base() {
        
    }

    /// <summary>
    /// Because the base Serialize is not called either, not even the header fields are written, so
    /// the body is empty.
    /// </summary>
    public override void Serialize(NetworkWriter writer) {
        // no serialization needed because only carries type information
    }
    public override void Deserialize(NetworkReader reader) {
        // no deserialization needed since no data is transmitted
    }
}

public class TimeoutMessage : MessageTyped {
    public ushort turn;
    
    public TimeoutMessage() : base() {
        
    }

    public override void Serialize(NetworkWriter writer) {
        // turn is written as an unsigned 16-bit value, so it holds turns 0 to 65535.
        writer.Write(turn);
    }
    public override void Deserialize(NetworkReader reader) {
        turn = reader.ReadUInt16();
    }        
}        

public class HitMessage : MessageTyped {
    public Vector3 force;
    public Vector2 ballHitLocation;
    public int currentTurn;
    public Vector3 cueBallPos;
    
    public HitMessage() : base() {
    }

    /// <summary>
    /// The field order sets the wire layout: three floats of force, two of hit location, a 4-byte
    /// turn and three floats of cue-ball position, 36 bytes in all.
    /// </summary>
    public override void Serialize(NetworkWriter writer) {
        writer.Write(force);
        writer.Write(ballHitLocation);
        writer.Write(currentTurn);
        writer.Write(cueBallPos);
    }

    public override void Deserialize(NetworkReader reader) {
        force = reader.ReadVector3();
        ballHitLocation = reader.ReadVector2();
        currentTurn = reader.ReadInt32();
        cueBallPos = reader.ReadVector3();
    }
}

public class Vector3Message : MessageTyped {
    public Vector3 v3;
    public Vector3Message() : base() {}
    
    public override void Serialize(NetworkWriter writer) {
        writer.Write(v3);
    }
    
    public override void Deserialize(NetworkReader reader) {
        v3 = reader.ReadVector3();
    }
}        

public class IntMessage: MessageTyped {
    public int i;
    
    public IntMessage() : base() {}

    public override void Serialize(NetworkWriter writer) {
        writer.Write(i);
    }
    public override void Deserialize(NetworkReader reader) {
        i = reader.ReadInt32();
    }
}

public class BoolMessage: MessageTyped {
    public bool b;
    
    public BoolMessage() : base() {}
    
    public override void Serialize(NetworkWriter writer) {
        writer.Write(b);
    }
    
    public override void Deserialize(NetworkReader reader) {
        b = reader.ReadBoolean();
    }
}

public class QuaternionMessage : MessageTyped {
	public Quaternion q;
	public QuaternionMessage() : base() {}
    
    public override void Serialize(NetworkWriter writer) {
        writer.Write(q);
    }
    
    public override void Deserialize(NetworkReader reader) {
        q = reader.ReadQuaternion();
    }
}

public class ByteMessage : MessageTyped {
    public byte[] b;
    /// <summary>
    /// RelatedRecord is never written or read, so it stays local to the instance it was set on.
    /// </summary>
    public FullTurnRecord RelatedRecord;
    public ByteMessage() : base() {}

    public override void Serialize(NetworkWriter writer) {
        // WriteBytesAndSize prefixes the length so that ReadBytesAndSize can size the array on the
        // other side. b must be set before sending.
        writer.WriteBytesAndSize(b, b.Length);
    }
    
    public override void Deserialize(NetworkReader reader) {
        b = reader.ReadBytesAndSize();
    }
}

public class VecArrMessage : MessageTyped {
    public Vector3[] arr;
    public VecArrMessage(): base() {
    }
    
    public override void Deserialize(NetworkReader reader) {
        // The count comes first as a 16-bit short, which the reader uses to allocate the array
        // before reading that many vectors.
        short num = reader.ReadInt16();
        arr = new Vector3[num];
        for(int k = 0; k < num; k++) {
            arr[k] = reader.ReadVector3();
        }
    }
    
    public override void Serialize(NetworkWriter writer) {
        // Length is narrowed to short to match the reader. For example, 16 elements write the
        // count 16 followed by 16 vectors of 12 bytes each.
        short num = (short) arr.Length;
        writer.Write(num);
        for(int k = 0; k < num; k++) {
            writer.Write(arr[k]);
        }
    }
}

public class GameStateResetMessage : MessageTyped {
    public BallData[] arr;
    public BallType.Type? colorForLeftPlayer;
    public RuleMachine.State gameState;
    public bool ballInHand;
    public byte currentPlayerIndex;
    public long matchId;

    public GameStateResetMessage() : base() {
    }
    
    public override void Deserialize(NetworkReader reader) {
        short num = reader.ReadInt16();
        arr = new BallData[num];
        for(int k = 0; k < num; k++) {
            arr[k] = new BallData() {
                number = reader.ReadInt32(),
                pos = reader.ReadVector3(),
                pocketed = reader.ReadBoolean()
            };
        }
        // -1 stands for no colour assigned, and any other value is cast back to BallType.Type. For
        // example, a null colour is written as -1 and read back as null.
        int color = reader.ReadInt32();
        if(color == -1) {
            colorForLeftPlayer = null;
        }
        else {
            colorForLeftPlayer = (BallType.Type) color;
        }

        // Enum values travel as 32-bit ints, so both ends must share the same RuleMachine.State
        // numbering.
        gameState = (RuleMachine.State) reader.ReadInt32();
        ballInHand = reader.ReadBoolean();

        currentPlayerIndex = reader.ReadByte();
        matchId = reader.ReadInt64();
    }
    
    public override void Serialize(NetworkWriter writer) {
        // Each ball is written as number, position, then pocketed, the same order in which
        // Deserialize builds BallData.
        short num = (short)arr.Length;
        writer.Write(num);
        for(int k = 0; k < num; k++) {
            writer.Write(arr[k].number);
            writer.Write(arr[k].pos);
            writer.Write(arr[k].pocketed);
        }
        if(colorForLeftPlayer == null) {
            writer.Write(-1);
        }
        else {
            writer.Write((int) colorForLeftPlayer);
        }
        writer.Write((int)gameState);
        writer.Write(ballInHand);

        writer.Write(currentPlayerIndex);
        writer.Write(matchId);
    }

    public struct BallData {
        public int number;
        public Vector3 pos;
        public bool pocketed;
    }
}        

public class ChatMessage : MessageTyped {
    public long dtoId;
    public int chatIndex;
    
    public ChatMessage(): base() {}
    
    /// <summary>
    /// dtoId is read as 8 bytes and chatIndex as 4, in the order Serialize writes them.
    /// </summary>
    public override void Deserialize(NetworkReader reader) {
        dtoId = reader.ReadInt64();
        chatIndex = reader.ReadInt32();
    }
    
    public override void Serialize(NetworkWriter writer) {
        writer.Write(dtoId);
        writer.Write(chatIndex);
    }
}
