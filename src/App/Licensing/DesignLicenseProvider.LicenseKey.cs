/*
 * Derives a dash-separated numeric license key from this machine and application while holding
 * ShutdownLock. Each of the six flags chooses between hashing one identifying value (MAC address,
 * primary file name, assembly name, machine name, operating system or processor id) and rehashing
 * the key built so far. Each chosen MD5 digest of the UTF-16 text supplies two bytes to the key.
 */
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

namespace App.Licensing{
	internal partial class DesignLicenseProvider:LicenseProvider{
		internal static string ComputeLicenseKey(bool e, bool t, bool @as, bool bp, bool bq, bool br){
			
			lock(ShutdownLock) {
				
				string key = "";
				// One MD5 instance serves every hash in this method.
				MD5 md5 = new MD5CryptoServiceProvider();
				if (bq) {
					byte[] macbytes = md5.ComputeHash(Encoding.Unicode.GetBytes(GetMacAddress()));
					// "d3" writes a byte as three zero-padded decimal digits, so 7 becomes "007"
					// and a segment from two bytes has six digits.
					key = macbytes[3].ToString("d3");
					key += macbytes[11].ToString("d3") + "-";
				} else {
					// This literal prefix is the text that later fallback branches hash when their
					// flags are false.
					key = "000-000-";
				}
				if (e) {
					byte[] prifilebytes = md5.ComputeHash(Encoding.Unicode.GetBytes(GetPrimaryFileName()));
					key += prifilebytes[3].ToString("d3");
					key += prifilebytes[11].ToString("d3") + "-";
				} else {
					// A fallback hashes the key accumulated so far, so its digits depend on every
					// earlier segment and the blocks must keep this order.
					byte[] ed = md5.ComputeHash(Encoding.Unicode.GetBytes(key));
					key += ed[6].ToString("d3");
					key += ed[7].ToString("d3") + "-";
				}
				if (t) {
					byte[] assemblybytes = md5.ComputeHash(Encoding.Unicode.GetBytes(GetAssemblyName()));
					key += assemblybytes[3].ToString("d3");
					key += assemblybytes[11].ToString("d3") + "-";
				} else {
					byte[] nl = md5.ComputeHash(Encoding.Unicode.GetBytes(key));
					key += nl[15].ToString("d3");
					key += nl[7].ToString("d3") + "-";
				}
				if (@as) {
					byte[] machinenamebytes = md5.ComputeHash(Encoding.Unicode.GetBytes(GetMachineName()));
					key += machinenamebytes[3].ToString("d3");
					key += machinenamebytes[11].ToString("d3") + "-";
				} else {
					byte[] pm = md5.ComputeHash(Encoding.Unicode.GetBytes(key));
					key += pm[2].ToString("d3");
					key += pm[14].ToString("d3") + "-";
				}
				if (bp) {
					byte[] osbytes = md5.ComputeHash(Encoding.Unicode.GetBytes(GetOperatingSystem()));
					key += osbytes[3].ToString("d3");
					key += osbytes[11].ToString("d3") + "-";
				} else {
					byte[] js = md5.ComputeHash(Encoding.Unicode.GetBytes(key));
					key += js[1].ToString("d3");
					key += js[9].ToString("d3") + "-";
				}
				if (br) {
					byte[] procorbytes = md5.ComputeHash(Encoding.Unicode.GetBytes(GetProcessorId()));
					key += procorbytes[3].ToString("d3");
					// The final segment gets no trailing dash.
					key += procorbytes[11].ToString("d3");
				} else {
					byte[] rs = md5.ComputeHash(Encoding.Unicode.GetBytes(key));
					key += rs[6].ToString("d3");
					key += rs[8].ToString("d3");
				}
				return key;
			}
		}
	}
}
