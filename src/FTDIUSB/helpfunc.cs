/*
 * Extension methods convert between byte arrays and strings using the platform's default text
 * encoding.
 */
namespace FTDIUSB
{
	using System;
	using System.Text;


	static class helpfunc
	{	
		public static String ByteArrayToString(this byte[] abyte){
			return Encoding.Default.GetString(abyte);
		}
		public static byte[] StringToByteArray(this String str){
			return Encoding.Default.GetBytes(str);
		}		
	}
}
