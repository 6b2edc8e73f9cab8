namespace System.Threading {
	
	
	internal class Thread {
		
		public Thread() {
		}
	}
}
