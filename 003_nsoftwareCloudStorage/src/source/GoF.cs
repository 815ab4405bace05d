namespace cs220U
{
	/// <summary>
	/// This is the base frame. T holds the wire type and is -1 until set. AX is true unless a
	/// subclass overrides it, as PADDING and ACK do.
	/// </summary>
	internal class GoF
	{
		public int N()
		{
			return this.T;
		}

		public virtual bool AX()
		{
			return true;
		}

		public virtual void wz(Got reader)
		{
		}

		public virtual void AT(Got writer)
		{
		}

		/// <summary>
		/// The size is found by fully encoding into a scratch writer.
		/// </summary>
		public virtual int E()
		{
			Got writer = new Got();
			this.AT(writer);
			return writer.M();
		}

		/// <summary>
		/// Several types share one class. T is set after construction so the class sees the real
		/// value; ACK uses it to tell 2 from 3. An unknown type gets a plain GoF that reads no
		/// body.
		/// </summary>
		public static GoF b(int type)
		{
			GoF result;
			switch (type)
			{
			case 0:
				result = new GoC();
				break;
			case 1:
				result = new Gou();
				break;
			case 2:
			case 3:
				result = new GoR();
				break;
			case 4:
				result = new God();
				break;
			case 5:
				result = new GoM();
				break;
			case 6:
				result = new Gow();
				break;
			case 7:
				result = new Gox();
				break;
			case 8:
			case 9:
			case 10:
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				result = new Goq();
				break;
			case 16:
				result = new GoV();
				break;
			case 17:
				result = new Goy();
				break;
			case 18:
			case 19:
				result = new Gos();
				break;
			case 20:
				result = new Goo();
				break;
			case 21:
				result = new GoL();
				break;
			case 22:
			case 23:
				result = new Goz();
				break;
			case 24:
				result = new GLt();
				break;
			case 25:
				result = new GLG();
				break;
			case 26:
				result = new GLa();
				break;
			case 27:
				result = new GLk();
				break;
			case 28:
				result = new GLN(28);
				break;
			case 29:
				result = new GLN(29);
				break;
			case 30:
				result = new GLp();
				break;
			default:
				result = new GoF();
				break;
			}
			result.T = type;
			return result;
		}

		public static aet p(byte[] payload)
		{
			aet frames = new aet();
			Got reader = new Got(payload);
			// Each loop iteration reads one type byte and then that frame's body, until no bytes
			// remain.
			while (reader.I() > 0)
			{
				int type = reader.H();
				GoF frame = GoF.b(type);
				frame.wz(reader);
				frames.Add(frame);
			}
			return frames;
		}

		protected internal int T = -1;
	}
}
