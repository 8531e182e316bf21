# Stand-in for the app's gui_launcher.py: opens no window; prints the script it was asked to open and the folder it runs in.
import os
import sys

print("gui_launcher.py: open %s in %s" % (" ".join(sys.argv[1:]), os.getcwd()))
