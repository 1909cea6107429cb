namespace FTDIUSB
{
	using System;
	using System.Text;


	class helpfunc
	{	
		public static String ByteArrayToString(byte[] abyte){
			// Default is the system ANSI code page despite the ASCIIEncoding prefix.
			return ASCIIEncoding.Default.GetString(abyte);
		}
		public static byte[] StringToByteArray(String str){
			return ASCIIEncoding.Default.GetBytes(str);
		}		
	}
}
