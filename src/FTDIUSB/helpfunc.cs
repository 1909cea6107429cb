namespace FTDIUSB
{
	using System;
	using System.Text;


	static class helpfunc
	{	
		public static String ByteArrayToString(this byte[] abyte){
			// Default is the system ANSI code page despite the ASCIIEncoding prefix.
			return ASCIIEncoding.Default.GetString(abyte);
		}
		public static byte[] StringToByteArray(this String str){
			return ASCIIEncoding.Default.GetBytes(str);
		}		
	}
}
