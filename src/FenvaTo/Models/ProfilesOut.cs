using System;
using System.Collections.ObjectModel;

namespace FenvaTo.Models{
  /// <summary>
  /// The profiles file: a 4-byte profile count, then each profile as ProfileOut writes it.
  /// </summary>
  public class ProfilesOut {
    public ProfileOut[] profiles;
    public int Size {
      get {
        int size = 4;
        foreach (ProfileOut profile in profiles)
          size += profile.Size;
        return size;
      }
    }
    public static ProfilesOut FromProfiles(ObservableCollection<Profile> profiles) {
      ProfilesOut output = new ProfilesOut();
      output.profiles = new ProfileOut[profiles.Count];
      for (int i = 0; i < profiles.Count; i++)
        output.profiles[i] = ProfileOut.FromProfile(profiles[i]);
      return output;
    }
    public byte[] ToBinary() {
      byte[] buf = new byte[Size];
      int current = 0;
      Array.Copy(BitConverter.GetBytes(profiles.Length), 0, buf, current, 4);
      current += 4;
      foreach (ProfileOut profile in profiles)
        current += profile.IntoBinary(buf, current);
      return buf;
    }
    /// <summary>
    /// A short or broken file throws, as the counts and lengths are read through the same check
    /// as BindingOut's.
    /// </summary>
    public static ProfilesOut FromBinary(byte[] buf) {
      ProfilesOut output = new ProfilesOut();
      int current = 0;
      output.profiles = new ProfileOut[BindingOut.ReadLength(buf, current)];
      current += 4;
      for (int i = 0; i < output.profiles.Length; i++)
        current += ProfileOut.FromBinary(buf, current, out output.profiles[i]);
      return output;
    }
    /// <summary>
    /// Each profile gets a new session id; its bindings are made after its saved id is set, so
    /// their commands' empty targets point at this profile.
    /// </summary>
    public ObservableCollection<Profile> ToProfiles() {
      ObservableCollection<Profile> output = new ObservableCollection<Profile>();
      foreach (ProfileOut p in profiles) {
        Profile profile = new Profile(MainWindow.GetProfileSessionId()) { id = p.id, Name = p.name, IsDefault = p.isDefault, Bindings = new ObservableCollection<JoystickBinding>() };
        foreach (BindingOut binding in p.bindings)
          profile.Bindings.Add(binding.ToJoystickBinding(profile));
        output.Add(profile);
      }
      return output;
    }
  }

  /// <summary>
  /// One profile in the file: id, default flag, name as a 4-byte length and one byte per char,
  /// then the binding count and the bindings.
  /// </summary>
  public class ProfileOut {
    public Guid id;
    public bool isDefault;
    public string name;
    public BindingOut[] bindings;
    public int Size {
      get {
        int size = 16 + 1 + 4 + ((name != null) ? name.Length : 0) + 4;
        foreach (BindingOut binding in bindings)
          size += binding.Size;
        return size;
      }
    }
    public static ProfileOut FromProfile(Profile profile) {
      ProfileOut output = new ProfileOut();
      output.id = profile.id;
      output.isDefault = profile.IsDefault;
      output.name = profile.Name;
      output.bindings = new BindingOut[profile.Bindings.Count];
      for (int i = 0; i < output.bindings.Length; i++)
        output.bindings[i] = BindingOut.FromJoystickBinding(profile.Bindings[i]);
      return output;
    }
    public int IntoBinary(byte[] buf, int start) {
      int current = start;
      Array.Copy(id.ToByteArray(), 0, buf, current, 16);
      current += 16;
      buf[current] = (byte)((isDefault) ? 1 : 0);
      current += 1;
      Array.Copy(BitConverter.GetBytes((name != null) ? name.Length : 0), 0, buf, current, 4);
      current += 4;
      if (name != null) {
        for (int i = 0; i < name.Length; i++) {
          buf[current] = (byte)name[i];
          current += 1;
        }
      }
      Array.Copy(BitConverter.GetBytes(bindings.Length), 0, buf, current, 4);
      current += 4;
      foreach (BindingOut binding in bindings)
        current += binding.IntoBinary(buf, current);
      return current - start;
    }
    public static int FromBinary(byte[] buf, int start, out ProfileOut profile) {
      int current = start;
      ProfileOut p = new ProfileOut();
      byte[] guidBytes = new byte[16];
      Array.Copy(buf, current, guidBytes, 0, 16);
      current += 16;
      p.id = new Guid(guidBytes);
      p.isDefault = (buf[current] == 1);
      current += 1;
      char[] chars = new char[BindingOut.ReadLength(buf, current)];
      current += 4;
      for (int i = 0; i < chars.Length; i++) {
        chars[i] = (char)buf[current];
        current += 1;
      }
      p.name = new string(chars);
      p.bindings = new BindingOut[BindingOut.ReadLength(buf, current)];
      current += 4;
      for (int i = 0; i < p.bindings.Length; i++)
        current += BindingOut.FromBinary(buf, current, out p.bindings[i]);
      profile = p;
      return current - start;
    }
  }
}
