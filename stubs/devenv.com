#!/usr/bin/env bash
# A stand-in for devenv.com, the Visual Studio IDE's command line: a whole host program that
# can't be had here. It builds nothing; it prints what it was asked and a build summary.
echo "devenv $*"
echo "========== Done: 1 succeeded, 0 failed, 0 skipped =========="
